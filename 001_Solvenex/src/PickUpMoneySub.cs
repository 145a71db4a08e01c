/*
 * Shared subject that wraps a MoneyPickInfo, holding the amount and the picker's transform, into a
 * PickUpMoney event and sends it to the registered observers.
 */
namespace Solvenex {
public class PickUpMoneySub:Subject{
	private static PickUpMoneySub m_instance;
	private PickUpMoneySub(){}
	public static PickUpMoneySub GetInstance() {
		if (m_instance == null) {
			m_instance = new PickUpMoneySub ();
		}
		return m_instance;
	}

	public void PickUpMoney(MoneyPickInfo info) {
		ObEvent ev = new ObEvent ();
		ev.obj = info;
		ev.type = ObEventType.PickUpMoney;
		notify (ev);
	}
}

public class MoneyPickInfo{
    public int num;
    public UnityEngine.Transform picker;
}
}
