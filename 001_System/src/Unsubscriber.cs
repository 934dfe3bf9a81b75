namespace System
{
	/// <summary>
	/// Returned by <see cref="ObserverList{T}.AddObserver"/>: disposing it removes the observer again.
	/// </summary>
	public sealed class Unsubscriber<T> : IDisposable
	{
		private readonly ObserverList<T> _list;
		private readonly IObserver<T> _observer;

		public Unsubscriber(ObserverList<T> list, IObserver<T> observer)
		{
			_list = list;
			_observer = observer;
		}

		public void Dispose()
		{
			_list.RemoveObserver(_observer);
		}
	}
}
