namespace AdmFirewall
{
	internal class Http
	{
		/// <summary>
		/// The server address that Config saved, used as the ODBC Server of every UsuariosDAO job.
		/// </summary>
		public string getServidor()
		{
			return new Config().getIPServidor();
		}
	}
}
