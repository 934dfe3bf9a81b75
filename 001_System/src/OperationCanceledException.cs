/*
 * Signals that an operation was cancelled and can carry the CancellationToken that caused it. Each
 * constructor that takes a token first chains to the matching message constructor and then stores
 * the token. The parameterless form supplies a default message. Without a token argument the
 * property holds the default CancellationToken value. The token field is marked NonSerialized, so
 * serialization leaves it out.
 */
namespace System
{
	/// <summary>
	/// Implements the exception for cancelled tasks.
	/// </summary>
	/// <seealso cref="https://github.com/mono/mono/blob/master/mcs/class/CorLib/System/OperationCanceledException.cs"/>
	/// <seealso cref="http://msdn.microsoft.com/en-gb/library/system.operationcanceledexception.aspx"/>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class OperationCanceledException : SystemException
	{
		[NonSerialized]
		private System.Threading.CancellationToken _cancellationToken;

		
		public OperationCanceledException() : base ("Operation canceled.")
		{ }

		public OperationCanceledException(string message) : base(message)
		{ }

		public OperationCanceledException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		public OperationCanceledException(System.Threading.CancellationToken token)
			: this()
		{
			CancellationToken = token;
		}

		public OperationCanceledException(string message, System.Threading.CancellationToken token)
			: this(message)
		{
			CancellationToken = token;
		}

		public OperationCanceledException(string message, Exception innerException, System.Threading.CancellationToken token)
			: this(message, innerException)
		{
			CancellationToken = token;
		}

		public System.Threading.CancellationToken CancellationToken
		{
			get { return _cancellationToken; }
			private set { _cancellationToken = value; }
		}
	}
}
