/*
 * Runs UsuariosDAO against a local admfirewall database. Each test writes its own rows through the
 * sql helper, then checks connection, login, online presence, password change, licence and logo
 * results, some by reading the tables directly.
 */
using System;
using System.Data.Odbc;
using Xunit;

namespace AdmFirewall.Tests
{
	// Needs the database of db/admfirewall.sql on this machine (README, .ci/run).
	public class UsuariosDAOTests
	{
		private readonly UsuariosDAO dao = new UsuariosDAO();

		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with localhost saved,
		/// even after ConectaBancoNoServidorSalvo saves another server.
		/// </summary>
		public UsuariosDAOTests()
		{
			new Config().gravaServidor( "localhost" );
		}

		// The tests' own rows, written as root over the socket of Debian's MariaDB; values as parameters.
		private static object sql( string comando, params object[] valores )
		{
			// ODBC takes positional ? markers, so values bind in the order given. ExecuteScalar
			// returns the first column of the first row, which only the select callers use.
			using ( OdbcConnection conn = new OdbcConnection( "Driver={MySQL ODBC 5.1 Driver};Socket=/run/mysqld/mysqld.sock;Database=admfirewall;uid=root;" ) )
			{
				conn.Open();
				OdbcCommand cmd = new OdbcCommand( comando, conn );
				foreach ( object valor in valores )
				{
					cmd.Parameters.AddWithValue( "?", valor );
				}
				return cmd.ExecuteScalar();
			}
		}

		// A user that can log in, as README adds one (no validade); returns its usuarioID.
		private static int novoUsuario( string usuario, string senha )
		{
			// Removing any earlier user of that name, together with its data, online and email
			// rows, lets a test run again on the same database.
			sql( "delete u, d, o, e from admfirewall.usuarios u left join admfirewall.usuarios_dados d using (usuarioID) " +
				"left join admfirewall.usuarios_online o using (usuarioID) left join postfix.emails e using (usuarioID) where u.usuario = ?", usuario );
			sql( "insert into admfirewall.usuarios (usuario) values (?)", usuario );
			int id = Convert.ToInt32( sql( "select usuarioID from admfirewall.usuarios where usuario = ?", usuario ) );
			// The password key joins the new usuarioID and the login, for example 7|teste_login,
			// so it can only be set after the insert has assigned the id.
			sql( "update admfirewall.usuarios set senha = aes_encrypt(?, concat(usuarioID, '|', usuario)) where usuarioID = ?", senha, id );
			sql( "insert into admfirewall.usuarios_dados (usuarioID, primeiro_nome, ultimo_nome) values (?, ?, ?)", id, "Maria", "Silva" );
			return id;
		}

		[Fact]
		public void ConectaBancoNoServidorSalvo()
		{
			Assert.True( dao.conectaBanco() );
			new Config().gravaServidor( "127.0.0.2" );
			Assert.False( dao.conectaBanco() );
		}

		[Fact]
		public void LoginComSenhaCertaEErrada()
		{
			int id = novoUsuario( "teste_login", "certa" );
			DadosUsuarios dados = dao.verificaUsuario( "teste_login", "certa" );
			Assert.Equal( id, dados.Id );
			Assert.Equal( "teste_login", dados.Usuario );
			Assert.Equal( "Maria Silva", dados.Nome );
			Assert.Null( dao.verificaUsuario( "teste_login", "errada" ) );
		}

		[Fact]
		public void PresencaOnline()
		{
			int id = novoUsuario( "teste_online", "x" );
			int fora = novoUsuario( "teste_offline", "x" );
			// The old date lets the check below show that atualizaOnline moved it to within the
			// last minute.
			sql( "insert into admfirewall.usuarios_online (usuarioID, data) values (?, '2000-01-01')", id );
			Assert.True( dao.atualizaOnline( id ) );
			Assert.Equal( 1L, Convert.ToInt64( sql( "select timestampdiff(second, data, now()) < 60 from admfirewall.usuarios_online where usuarioID = ?", id ) ) );
			Assert.True( dao.verificaOnline( id ) );
			// A user with no online row counts as offline.
			Assert.False( dao.verificaOnline( fora ) );
		}

		[Fact]
		public void TrocaDeSenhaValeNoLoginENoEmail()
		{
			int id = novoUsuario( "teste_senha", "velha" );
			sql( "insert into postfix.emails (usuarioID, senha) values (?, ?)", id, "" );
			Assert.True( dao.validaSenha( id, "velha" ) );
			Assert.False( dao.validaSenha( id, "errada" ) );

			Assert.True( dao.atualizaSenha( id, "nova" ) );
			Assert.NotNull( dao.verificaUsuario( "teste_senha", "nova" ) );
			Assert.Null( dao.verificaUsuario( "teste_senha", "velha" ) );
			// The email password is stored as a crypt hash, so encrypting the new password with
			// the stored value as salt must give that value back.
			Assert.Equal( 1L, Convert.ToInt64( sql( "select encrypt(?, senha) = senha from postfix.emails where usuarioID = ?", "nova", id ) ) );
		}

		[Fact]
		public void SemValidadeNaoHaLicenca()
		{
			int id = novoUsuario( "teste_licenca", "x" );
			Assert.Equal( 0, dao.validaLicencaLogin( id ) );
			Assert.Equal( 0, dao.validaLicencaLogado( id ) );
		}

		[Fact]
		public void LogoSelecionado()
		{
			sql( "delete from admfirewall.logos" );
			sql( "insert into admfirewall.logos (imagem, sel) values (?, 0)", "outro.png" );
			// A logo that is not selected is not returned; with none selected, the result is
			// empty.
			Assert.Equal( "", dao.retornaLogo() );
			sql( "insert into admfirewall.logos (imagem, sel) values (?, 1)", "logo.png" );
			Assert.Equal( "logo.png", dao.retornaLogo() );
		}
	}
}
