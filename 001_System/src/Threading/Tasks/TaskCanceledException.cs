namespace System.Threading.Tasks
{
	/// <summary>
	/// Implements the exception for cancelled tasks.
	/// </summary>
	/// <seealso cref="https://github.com/mono/mono/blob/master/mcs/class/CorLib/System/OperationCanceledException.cs"/>
	/// <seealso cref="http://msdn.microsoft.com/en-gb/library/system.operationcanceledexception.aspx#Anchor_5"/>
	[Serializable]
	public class TaskCanceledException : OperationCanceledException
	{
		/// <summary>
		/// Marked NonSerialized, so serialization leaves it out. Task returns this field.
		/// </summary>
		[NonSerialized]
		private Task m_canceledTask;

		/// <summary>
		/// Same as the base constructors, but with its own default message.
		/// </summary>
		public TaskCanceledException()
			: base("Task canceled.")
		{ }

		public TaskCanceledException(string message)
			: base(message)
		{ }

		public TaskCanceledException(string message, Exception innerException) : base(message, innerException)
		{ }

		public Task Task
		{
			get { return m_canceledTask; }
		}
	}
}
