/*
 * Encrypts strings with AES into one Base64 string and back, each with its own random IV stored
 * before the cipher text. Both directions take their key from getChave, so Decrypt needs the same
 * useHashing flag that Encrypt was given.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AdmFirewall
{
	/// <summary>
	/// Encrypts what Config saves: AES under the class's key (SHA-256 of it when useHashing),
	/// a fresh IV before the cipher text, all as one line of Base64.
	/// </summary>
	internal class CryptorEngine
	{
		private const string chave = "AdmFirewall|Config|chave-32bytes";

		public string Encrypt( string texto, bool useHashing )
		{
			using ( Aes aes = Aes.Create() )
			{
				byte[] iv = aes.IV;
				byte[] dados = Encoding.UTF8.GetBytes( texto );
				byte[] cifrado;
				using ( ICryptoTransform cifra = aes.CreateEncryptor( getChave( useHashing ), iv ) )
				{
					cifrado = cifra.TransformFinalBlock( dados, 0, dados.Length );
				}
				// With the default PKCS7 padding, 5 bytes of text give 16 cipher bytes, so 32
				// bytes in all and 44 Base64 characters.
				byte[] saida = new byte[ iv.Length + cifrado.Length ];
				iv.CopyTo( saida, 0 );
				cifrado.CopyTo( saida, iv.Length );
				return Convert.ToBase64String( saida );
			}
		}

		public string Decrypt( string textoCifrado, bool useHashing )
		{
			byte[] dados = Convert.FromBase64String( textoCifrado );
			// Matches the 16-byte IV that Encrypt wrote first; input shorter than 16 bytes makes
			// Array.Copy throw.
			byte[] iv = new byte[ 16 ];
			Array.Copy( dados, iv, iv.Length );
			using ( Aes aes = Aes.Create() )
			using ( ICryptoTransform decifra = aes.CreateDecryptor( getChave( useHashing ), iv ) )
			{
				return Encoding.UTF8.GetString( decifra.TransformFinalBlock( dados, iv.Length, dados.Length - iv.Length ) );
			}
		}

		private static byte[] getChave( bool useHashing )
		{
			byte[] bytes = Encoding.UTF8.GetBytes( chave );
			if ( !useHashing )
			{
				return bytes;
			}
			using ( SHA256 sha = SHA256.Create() )
			{
				return sha.ComputeHash( bytes );
			}
		}
	}
}
