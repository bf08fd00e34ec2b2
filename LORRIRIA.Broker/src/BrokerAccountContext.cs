using LORRIRIA.Interfaces;

internal sealed class BrokerAccountContext
{
	#region Private Fields

	private IBrokerClient brokerClient;
	/// <summary>
	/// Set only in the constructor, so the account parameters stay fixed while the client and index
	/// can change.
	/// </summary>
	private AccountParams accountParams;
	private int accountIndex;

	#endregion

	#region Constructor

	/// <summary>
	/// Assigns through the same setters the public update methods use.
	/// </summary>
	public BrokerAccountContext(IBrokerClient client, AccountParams account, int index)
	{
		SetBrokerClient(client);
		SetAccountParams(account);
		SetAccountIndex(index);
	}

	#endregion

	#region Public Methods

	public IBrokerClient GetBrokerClient()
	{
		return brokerClient;
	}

	public AccountParams GetAccountParams()
	{
		return accountParams;
	}

	public int GetAccountIndex()
	{
		return accountIndex;
	}

	public void SetAccountIndex(int index)
	{
		accountIndex = index;
	}

	/// <summary>
	/// Swaps only the client; account parameters and index stay, and later GetBrokerClient calls
	/// return the new client.
	/// </summary>
	public void UpdateBrokerClient(IBrokerClient client)
	{
		SetBrokerClient(client);
	}

	#endregion

	#region Private Methods

	private void SetBrokerClient(IBrokerClient client)
	{
		brokerClient = client;
	}

	private void SetAccountParams(AccountParams account)
	{
		accountParams = account;
	}

	#endregion
}
