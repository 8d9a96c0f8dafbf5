/*
 * Holds a user's id, login and full name as verificaUsuario returns them.
 */
namespace AdmFirewall
{
	internal class DadosUsuarios
	{
		public int Id { get; set; }
		public string Usuario { get; set; }
		public string Nome { get; set; }
	}
}
