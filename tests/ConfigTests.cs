/*
 * Checks that Config saves the server and the login encrypted in files under getLocal and reads
 * them back unchanged. An empty server or a missing login file counts as nothing saved.
 */
using System.IO;
using Xunit;

// The tests share Config's saved files and one database.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace AdmFirewall.Tests
{
	public class ConfigTests
	{
		private readonly Config config = new Config();

		/// <summary>
		/// Path of one of Config's saved files inside its getLocal folder.
		/// </summary>
		private string arquivo( string nome )
		{
			return config.getLocal() + "\\" + nome;
		}

		[Fact]
		public void ServidorSalvoVoltaCifrado()
		{
			Assert.True( config.gravaServidor( "servidor.exemplo" ) );
			Assert.Equal( "servidor.exemplo", config.getIPServidor() );
			Assert.DoesNotContain( "servidor.exemplo", File.ReadAllText( arquivo( "admfw_srv.cfg" ) ) );

			Assert.True( config.gravaServidor( "" ) );
			Assert.False( File.Exists( arquivo( "admfw_srv.cfg" ) ) );
			Assert.Equal( "", config.getIPServidor() );
		}

		[Fact]
		public void LoginSalvoVoltaNumaStringCifrada()
		{
			Assert.True( config.gravaUserSenha( "joão", "s3nha|x" ) );
			Assert.Equal( "joão|s3nha|x", config.getUserSenha() );
			Assert.DoesNotContain( "s3nha", File.ReadAllText( arquivo( "admfw_usr.cfg" ) ) );

			// Without its file, the saved login reads back as null.
			File.Delete( arquivo( "admfw_usr.cfg" ) );
			Assert.Null( config.getUserSenha() );
		}
	}
}
