namespace QuanoTix.Engine
{
	public class ClientManager
	{

		public ClientManager()
		{
		}
	}
}
