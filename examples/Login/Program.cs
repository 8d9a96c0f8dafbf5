/*
 * Saves the command-line server and login through Config and reads them back, then logs into the
 * database as that user and prints its data, licence minutes, online update and logo. It exits
 * with 2 on wrong arguments, 1 on a failed connection or login, and 0 otherwise.
 */
using System;

namespace AdmFirewall.Exemplo
{
	// What the program's login window does: mono Login.exe SERVIDOR USUARIO SENHA
	internal static class Program
	{
		private static int Main( string[] args )
		{
			if ( args.Length != 3 )
			{
				Console.WriteLine( "uso: mono Login.exe SERVIDOR USUARIO SENHA" );
				return 2;
			}
			Config config = new Config();
			config.gravaServidor( args[ 0 ] );
			config.gravaUserSenha( args[ 1 ], args[ 2 ] );
			// The saved login reads back as user|password; a limit of two parts keeps any '|'
			// inside the password, so joão|s3nha|x gives joão and s3nha|x.
			string[] login = config.getUserSenha().Split( new[] { '|' }, 2 );
			Console.WriteLine( "servidor salvo: " + config.getIPServidor() + ", login salvo: " + login[ 0 ] );

			UsuariosDAO dao = new UsuariosDAO();
			if ( !dao.conectaBanco() )
			{
				Console.WriteLine( "sem conexão com o banco em " + args[ 0 ] );
				return 1;
			}
			DadosUsuarios usuario = dao.verificaUsuario( login[ 0 ], login[ 1 ] );
			if ( usuario == null )
			{
				Console.WriteLine( "login falhou" );
				return 1;
			}
			Console.WriteLine( "Id: " + usuario.Id + ", Nome: " + usuario.Nome );

			int minutos = dao.validaLicencaLogin( usuario.Id );
			Console.WriteLine( "licença (minutos): " + minutos );
			if ( minutos > 0 )
			{
				Console.WriteLine( "online: " + dao.atualizaOnline( usuario.Id ) );
			}
			Console.WriteLine( "logo: " + dao.retornaLogo() );
			return 0;
		}
	}
}
