using DSPcore.lib;

namespace QuanoTix.Engine
{
	// Sends the control messages of ControlLogic (id, value: 1 tap/DOWN, 0 UP, 2 RESET, 5 FIRE, text) to the selected device
	public class ConnectionManager
	{
		public static ConnectionManager Instance { get; } = new ConnectionManager();

		public ConnectionManager()
		{
		}

		public Task SendDCN(string id, int value, string text)
		{
			// This always targets the currently selected device. The send is synchronous and the
			// returned task is already complete.
			ManageDSP.SEND_DCN(DSPdata.MainModData.DeviceID, id, value, text);
			return Task.CompletedTask;
		}
	}
}
