using UnityEngine;

namespace com.torvinex.utils
{
	/// <summary>
	/// Interface that poolable objects must conform with to be used by PooledGameObject.
	/// </summary>
	public interface IPoolableGameObject
	{
		#region Properties

		/// <summary>
		/// Get the reference to the gameObject's attached behavior.
		/// </summary>
		GameObject gameObject{ get; }

		/// <summary>
		/// Get the <see cref="PooledGameObject"/> that contains and manages this instance.
		/// </summary>
		PooledGameObject PooledObject{ get; }

		#endregion


		#region Pool callbacks

		/// <summary>
		/// Called when the object is being awakened from the pool.
		/// </summary>
		/// 
		/// <remarks>
		/// If you wish the destruction code to be called normally, call it from this callback.
		/// </remarks>
		void OnPoolAwake();

		/// <summary>
		/// Called when the object is being asleep to the pool.
		/// </summary>
		void OnPoolSleep();

		#endregion
	}
}
