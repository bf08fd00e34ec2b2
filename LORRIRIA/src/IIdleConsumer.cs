namespace LORRIRIA {
	/// <summary>
	/// The flag comes first and the string second; a listener cannot tell from the signature alone
	/// whether the string is set on success.
	/// </summary>
	public delegate void ConnectionState(bool res, string ex);

	/// <summary>
	/// Consumers report readiness through CanIdle so the caller can skip OnIdle when nothing is
	/// pending.
	/// </summary>
	public interface IIdleConsumer {
		/// <summary>
		/// Returns TRUE if the class wants to perform idle time maintenance
		/// based on some internal criteria.
		/// </summary>
		bool CanIdle();

		/// <summary>
		/// Called when the consumer should perform its idle-time function.
		/// </summary>
		void OnIdle();
	}
}
