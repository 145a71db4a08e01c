/*
 * Shared subject that sends a StageChanged event carrying the active StageWay to its observers,
 * such as ChallegenStageCtrl.
 */
namespace Solvenex {
public class StageChangedSub:Subject{
	private static StageChangedSub instance;
	private StageChangedSub(){}
	public static StageChangedSub getSingleton() {
		if (instance == null) {
			instance = new StageChangedSub ();
		}
		return instance;
	}

	public void StageChanged(StageWay activeWay) {
		ObEvent ev = new ObEvent ();
		ev.type = ObEventType.StageChanged;
		ev.obj = activeWay;
		notify (ev);
	}
}
}
