using UnityEngine;

namespace UnityEngine.UI
{
	public abstract class LoopScrollDataSource
	{
		public abstract void ProvideData(Transform transform, int idx);
	}
	
	/// <summary>
	/// Sends each cell its index via the ScrollCellIndex message; a single shared instance, since
	/// it holds no state.
	/// </summary>
	public class LoopScrollSendIndexSource : LoopScrollDataSource
	{
		public static readonly LoopScrollSendIndexSource Instance = new LoopScrollSendIndexSource();
		
		private LoopScrollSendIndexSource() {}
		
		public override void ProvideData(Transform transform, int idx)
		{
			// NOTE: this method should be avoided since it does not use code but message
			transform.SendMessage("ScrollCellIndex", idx);
		}
	}
	
	public class LoopScrollArraySource<T> : LoopScrollDataSource
	{
		T[] objectsToFill;
		
		public LoopScrollArraySource(T[] objectsToFill)
		{
			this.objectsToFill = objectsToFill;
		}
		
		/// <summary>
		/// idx must lie within objectsToFill; the element is delivered by the ScrollCellContent
		/// message.
		/// </summary>
		public override void ProvideData(Transform transform, int idx)
		{
			// NOTE: this method should be avoided since it does not use code but message
			transform.SendMessage("ScrollCellContent", objectsToFill[idx]);
		}
	}
}
