/*
 * Exercises EventSystem's subscribe, trigger and unsubscribe paths for a MonoBehaviour listener
 * and for a plain object. It checks that removed subscribers stop receiving triggers. It also
 * checks that removing one event leaves a component's other events in place.
 */
using UnityEngine;
using Xunit;

public class EventSystemTests : EngineTest
{
	/// <summary>
	/// Counts what arrives so each assertion reads totals: scores sums the points and deaths counts
	/// the calls.
	/// </summary>
	class Listener : MonoBehaviour
	{
		public int scores, deaths;
		public void OnScore(int points) { scores += points; }
		public void OnDeath() { deaths++; }
	}

	class PlainListener
	{
		public int scores;
		public void OnScore(int points) { scores += points; }
	}

	[Fact]
	public void PublishReachesSubscribersUntilTheyUnsubscribe()
	{
		var listener = new GameObject("Listener").AddComponent<Listener>();
		// The cast picks EventSystem's int-parameter delegate type, matching the int passed to
		// Trigger.
		EventSystem.Subscribe("test.score", listener, (EventSystem.IntParameterDelegate)listener.OnScore);

		EventSystem.Trigger("test.score", 5);
		Assert.Equal(5, listener.scores);

		EventSystem.UnSubscribe("test.score", listener);
		EventSystem.Trigger("test.score", 5);
		// The total stays at 5 because the second trigger reached nobody.
		Assert.Equal(5, listener.scores);
		Assert.Empty(EventSystem.GetSubscribers("test.score"));

		// An object that is no Component leaves by name and with the whole event alike.
		var plain = new PlainListener();
		EventSystem.Subscribe("test.score", plain, (EventSystem.IntParameterDelegate)plain.OnScore);
		EventSystem.UnSubscribe("test.score", plain);
		EventSystem.Subscribe("test.score", plain, (EventSystem.IntParameterDelegate)plain.OnScore);
		EventSystem.UnSubscribeAll("test.score");
		EventSystem.Trigger("test.score", 5);
		// Zero shows that neither the unsubscribed nor the UnSubscribeAll-removed subscription was
		// called.
		Assert.Equal(0, plain.scores);
	}

	[Fact]
	public void UnsubscribingOneEventKeepsAComponentsOtherEventsOnItsGameObject()
	{
		var listener = new GameObject("Listener").AddComponent<Listener>();
		EventSystem.Subscribe("test.a", listener, (System.Action)listener.OnDeath);
		EventSystem.Subscribe("test.b", listener, (System.Action)listener.OnDeath);

		EventSystem.UnSubscribe("test.a", listener);
		EventSystem.TriggerOnGameObject("test.a", listener.gameObject);
		EventSystem.TriggerOnGameObject("test.b", listener.gameObject);

		// One death, because only test.b still fired.
		Assert.Equal(1, listener.deaths);
		// Removes the last subscription so nothing outlives the test.
		EventSystem.UnSubscribe("test.b", listener);
	}
}
