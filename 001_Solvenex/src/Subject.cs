/*
 * Base observer registry: observers are kept in insertion order without duplicates, and each event
 * reaches them in list order.
 */
using System.Collections.Generic;

namespace Solvenex {
public class Subject{
	protected List<Observer> observers;

	public Subject() {
		observers = new List<Observer> ();
	}

	/// <summary>
	/// Null entries are skipped, and after the pass only the last null found is removed, so at most
	/// one is removed per call.
	/// </summary>
	protected virtual void notify(ObEvent obEvent) {
		int null_index = -1;
		for (int i = 0; i < observers.Count; i++) {
			Observer observer = observers [i];
			if (observer == null) {
				null_index = i;
			} else {
				observer.onNotify (obEvent);
			}
		}
		if (null_index != -1) {
			observers.RemoveAt (null_index);
		}
	}

	public void addObserver(Observer observer) {
		if (!observers.Contains (observer)) {
			observers.Add (observer);
		}
	}

	/// <summary>
	/// Inserts at index when it lies inside the list and appends otherwise; with 2 observers, index
	/// 5 appends.
	/// </summary>
	public void addObserver(Observer observer, int index) {
		if (!observers.Contains (observer)) {
			if (observers.Count > index) {
				observers.Insert (index, observer);
				return;
			}
			observers.Add (observer);
		}
	}

	public void removeObserver(Observer observer) {
		observers.Remove (observer);
	}

	public void clearObserver() {
		observers.Clear ();
	}
}
}
