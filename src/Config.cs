/*
 * Saves and loads two settings files in the user's roaming application-data folder: a server
 * address, and a user name with password. Each value is encrypted with CryptorEngine and written
 * as a single string, then read back from the first line and decrypted. Each write method deletes
 * the old file before creating the new one. Every method catches exceptions, shows a message box,
 * and returns false, "" or null instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace AdmFirewall
{
	internal class Config
	{
		/// <summary>
		/// On failure this returns "", so the file paths built below become just a leading
		/// backslash plus the file name.
		/// </summary>
		public string getLocal()
		{
			try
			{
				return Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
			}
			catch( Exception e )
			{
				MessageBox.Show( e.Message );
				return "";
			}
		}

		public bool gravaServidor( string IP ) {
			try
			{
				string fullName = getLocal() + "\\admfw_srv.cfg";
				// File.Delete does not throw for a missing file, so this always clears the old
				// value. An empty IP leaves no file, which getIPServidor then reports as "".
				File.Delete( fullName );
				if ( IP != "" )
				{
					FileInfo fileInfo = new FileInfo( fullName );
					StreamWriter sw = fileInfo.CreateText();
					CryptorEngine cryptor = new CryptorEngine();
					sw.Write( cryptor.Encrypt( IP, true ) );
					sw.Close();
				}
				return true;
			}
			catch( Exception e )
			{
				MessageBox.Show( "Erro encontrado: " + e, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand );
				return false;
			}
		}

		public bool gravaUserSenha( string usuario, string senha ) {
			try
			{
				string fullName = getLocal() + "\\admfw_usr.cfg";
				File.Delete( fullName );
				FileInfo fileInfo = new FileInfo( fullName );
				StreamWriter sw = fileInfo.CreateText();
				CryptorEngine cryptor = new CryptorEngine();
				// The two values are joined with "|", so a reader splitting the decrypted text
				// gets the user first and the password second.
				String strDado = usuario + "|" + senha;
				sw.Write( cryptor.Encrypt( strDado, true ) );
				sw.Close();
				return true;
			}
			catch( Exception e )
			{
				MessageBox.Show( "Erro encontrado: " + e, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand );
				return false;
			}
		}

		public string getIPServidor() {
			try
			{
				string fullName = getLocal() + "\\admfw_srv.cfg";
				if ( !File.Exists( fullName ) )
				{
					return "";
				}

				StreamReader read = File.OpenText( fullName );
				CryptorEngine cryptor = new CryptorEngine();
				// Write adds no newline, so the whole ciphertext sits on this first line.
				string ipCrypt = read.ReadLine();
				read.Close();
				return cryptor.Decrypt( ipCrypt, true );
			}
			catch( Exception e )
			{
				MessageBox.Show( "Erro encontrado: " + e, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand );
				return null;
			}
		}

		public string getUserSenha() {
			try
			{
				string fullName = getLocal() + "\\admfw_usr.cfg";
				if ( !File.Exists( fullName ) )
				{
					// Unlike getIPServidor, a missing file gives null here rather than "".
					return null;
				}

				StreamReader read = File.OpenText( fullName );
				CryptorEngine cryptor = new CryptorEngine();
				string senhaCrypt = read.ReadLine();
				read.Close();

				return cryptor.Decrypt( senhaCrypt, true );
			}
			catch( Exception e )
			{
				MessageBox.Show( "Erro encontrado: " + e, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand );
				return null;
			}
		}
	}
}
