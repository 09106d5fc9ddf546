using UnityEngine;
using Xunit;

public class PoolTests : EngineTest
{
	/// <summary>
	/// Counts the messages the pool sends to each instance it hands out and takes back.
	/// </summary>
	class Spark : MonoBehaviour
	{
		public int instantiated, destroyed;
		void OnPoolInstantiate() { instantiated++; }
		void OnPoolDestroy() { destroyed++; }
	}

	[Fact]
	public void APooledObjectGoesBackToItsPoolAndIsHandedOutAgain()
	{
		var prefab = EngineHost.NewPrefab("Spark");
		prefab.AddComponent<PooledObject>().initPoolSize = 2;
		prefab.AddComponent<Spark>();
		var spawner = EngineHost.NewPrefab("Gun");
		spawner.AddComponent<InstantiateOnInstantiate>();
		// The field is private, so it is set through reflection.
		typeof(InstantiateOnInstantiate).GetField("_objectsToInstantiate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(spawner.GetComponent<InstantiateOnInstantiate>(), new[] { prefab });
		var gunPool = GenericPool<InstantiateOnInstantiate>.CreatePool(spawner.GetComponent<InstantiateOnInstantiate>(), 1);

		var gun = gunPool.Instantiate(new Vector3(1, 2, 3), Quaternion.identity);
		// Instantiating the gun also instantiates the spark, at the gun's position.
		var spark = Object.FindObjectOfType<Spark>();
		Assert.Equal(new Vector3(1, 2, 3), spark.transform.position);
		Assert.Equal(1, spark.instantiated);

		spark.GetComponent<PooledObject>().Destroy();
		Assert.False(spark.gameObject.activeSelf);
		Assert.Equal(1, spark.destroyed);

		// Asking for the prefab again returns the same instance that was put back, active once
		// more.
		Assert.Same(spark.gameObject, ObjectPool.Instantiate(prefab, Vector3.zero, Quaternion.identity));
		Assert.True(spark.gameObject.activeSelf);
		gunPool.Destroy(gun);
		Assert.False(gun.gameObject.activeSelf);
	}

	[Fact]
	public void ObjectTrackerHidesDestroyedLevelObjectsAndResetBringsThemBack()
	{
		var door = new GameObject("SecretDoor");
		var gibsPrefab = EngineHost.NewPrefab("Gibs");
		var gibs = ObjectTracker.TrackedInstantiate(gibsPrefab, Vector3.zero, Quaternion.identity);

		ObjectTracker.TrackedDestroy(door);
		Assert.False(door.activeSelf);
		// TrackedDestroy only deactivates the object, so Unity's null check still finds it alive.
		Assert.True(door != null);

		ObjectTracker.Reset();
		// The tracked copy's removal shows only after a frame has passed.
		Frames(1);

		Assert.True(door.activeSelf);
		Assert.True(gibs == null);
	}
}
