/*
 * Sets when a scope opens and closes its connection; Default and StartDisconnected are both zero.
 */
namespace DbIdiom
{
	public enum DbConnectionScopeBehavior
	{
		Default = 0,
		StartDisconnected = 0,
		StartConnected,
		DeferredOpenConnectionAndKeepAlive,
		OpenClosePerCommandExecution
	}
}
