/*
 * Data access for user accounts against a MySQL database reached over ODBC, whose server address
 * comes from Http.getServidor(). Each public method builds its own connection string, opens a
 * fresh connection, runs one query (or two, in the password change), closes the connection and
 * returns. No state is kept between calls, so methods can be called in any order. Any exception is
 * printed to the console and turned into a fallback value (false, null, 0 or an empty string), so
 * callers cannot tell a database error from a negative answer.
 */
using System;
using System.Text;
using System.Data.Odbc;
using System.Data;

namespace AdmFirewall
{
    class UsuariosDAO
    {
        /// <summary>
        /// Opens a connection and closes it right away without running a query; true means only
        /// that the server accepted the connection.
        /// </summary>
        public bool conectaBanco()
        {
            try
            {
                Http http = new Http();
                OdbcConnection conn = new OdbcConnection();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                conn.Close();
                return true;
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return false;
            }
        }
        /// <summary>
        /// Returns the user's id, login and full name when the login and password match, otherwise
        /// null. The password is never read back: MySQL decrypts the stored column with a key built
        /// from the row's own id and login, and compares the result to the given text.
        /// </summary>
        public DadosUsuarios verificaUsuario(string user, string pass)
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = "select t.*, concat(ud.primeiro_nome, ' ', ud.ultimo_nome) as nome from " +
                                    "(select usuarioID, usuario from usuarios where usuario = ? and aes_decrypt(senha, concat(usuarioID,'|',usuario)) = ?) t " +
                                    "inner join usuarios_dados ud on ud.usuarioID = t.usuarioID";
                // OdbcCommand binds parameters by position, not by name, so these two must be
                // added in the same order as the two ? marks. A null login or password is sent as
                // an empty string.
                cmd.Parameters.AddWithValue("@usuario", user ?? "");
                cmd.Parameters.AddWithValue("@senha", pass ?? "");
                OdbcDataReader dados = cmd.ExecuteReader();
                
                if (!dados.Read())
                {
                    conn.Close();
                    return null;
                }
                DadosUsuarios dadosUsu = new DadosUsuarios();
                // Column order follows the query: t.* gives usuarioID and usuario, then the
                // concatenated nome, hence indexes 0, 1 and 2.
                dadosUsu.Id = dados.GetInt32(0);
                dadosUsu.Usuario = dados.GetString(1);
                dadosUsu.Nome = dados.GetString(2);
                conn.Close();
                return dadosUsu;
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return null;
            }
        }
        /// <summary>
        /// Sets the user's usuarios_online timestamp to the server's now(); returns true even when
        /// no row matches the id.
        /// </summary>
        public bool atualizaOnline(int userID)
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = "update usuarios_online set data = now()" +
                                    "where usuarioID = " + userID;
                cmd.ExecuteNonQuery();
                conn.Close();
                return true;
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return false;
            }
        }
        /// <summary>
        /// True only when the given password decrypts-and-matches for this user id, using the same
        /// key rule as verificaUsuario.
        /// </summary>
        public bool validaSenha(int userID, string senha_antiga)
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = "select usuarioID, usuario from usuarios where usuarioID = '" + userID + "' and aes_decrypt(senha, concat(usuarioID,'|',usuario)) = ?";
                cmd.Parameters.AddWithValue("@senha", senha_antiga ?? "");
                OdbcDataReader dados = cmd.ExecuteReader();

                if (!dados.Read())
                {
                    conn.Close();
                    return false;
                }
                conn.Close();
                return true;
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return false;
            }
        }
        /// <summary>
        /// Writes the new password to two tables in one transaction: the usuarios row, encrypted
        /// with the id|login key, and the user's rows in the emails table of the postfix schema,
        /// using MySQL encrypt(). Commit runs only after both updates succeed. If either update
        /// throws, the method returns false without committing.
        /// </summary>
        public bool atualizaSenha(int userID, string nova_senha)
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.Transaction = conn.BeginTransaction();
                cmd.CommandText = "update usuarios" +
                                    " set senha = aes_encrypt(?, concat(usuarioID,'|',usuario)) where usuarioID = " + userID;
                cmd.Parameters.AddWithValue("@senha", nova_senha ?? "");
                cmd.ExecuteNonQuery();
                
                // The command object is reused, so the first parameter must be cleared. Otherwise
                // the second statement, which has one ? mark, would carry two bound values.
                cmd.Parameters.Clear();
                cmd.CommandText = "update postfix.emails" +
                                    " set senha = encrypt(?) where usuarioID = " + userID;
                cmd.Parameters.AddWithValue("@senha", nova_senha ?? "");
                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
                conn.Close();
                return true;
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return false;
            }
        }
        /// <summary>
        /// True when the user has any row in usuarios_online, whatever its timestamp.
        /// </summary>
        public bool verificaOnline(int userID)
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = "select usuarioID from usuarios_online where usuarioID = '" + userID + "'";
                OdbcDataReader dados = cmd.ExecuteReader();

                if (!dados.Read())
                {
                    conn.Close();
                    return false;
                }
                conn.Close();
                return true;
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return false;
            }
        }
        /// <summary>
        /// The return value is an int code. 0 means no row or an invalid window, 1 means the window
        /// is open but has no minutes left, and any other value is the minutes remaining. The
        /// decrypted validade is split into a login time (characters 1 to 19) and a logout time
        /// (from character 21). desloga is 1 once the login time has passed, and loga is 1 once
        /// both times have passed. minutos is the rounded minutes until logout, with null turned
        /// into 0.
        /// </summary>
        public int validaLicencaLogin(int userID)
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = "select desloga,loga,if(minutos is null,0,minutos) as minutos from " +
                                    "(select if(data_login < now(), 1, 0) as desloga, if(data_login < now() and data_logout < now(), 1, 0) as loga, round(TIME_TO_SEC(TIMEDIFF(data_logout, now()))/60) as minutos from ( " +
                                      "select substring(validade, 1, 19) as data_login, substring(validade, 21) as data_logout from ( " +
                                    "select AES_DECRYPT(validade, concat('online|',usuarioID,'|',usuario)) as validade from usuarios where usuarioID = " + userID + ") t) t2) t3;";
                OdbcDataReader dados = cmd.ExecuteReader();

                if (!dados.Read())
                {
                    conn.Close();
                    return 0;
                }
                // The values are read by column name and converted through their string form, so
                // this does not depend on the numeric type the driver returns for the computed
                // columns.
                int minutos = Convert.ToInt32(dados["minutos"].ToString());
                int desloga = Convert.ToInt32(dados["desloga"].ToString());
                int loga = Convert.ToInt32(dados["loga"].ToString());
                // The window is usable only when it has started but not ended. Example: logout 30
                // minutes ahead gives desloga=1, loga=0 and minutos=30, so 30 is returned. Logout
                // already passed gives loga=1, so 0 is returned.
                if (desloga == 1 && loga == 0)
                {
                    //retorna o tempo de licença em minutos.
                    if (minutos == 0)
                    {
                        conn.Close();
                        return 1;   // licença expirada
                    }
                    else
                    {
                        conn.Close();
                        return minutos;   // minuto da licença
                    }
                }
                else
                {
                    conn.Close();
                    return 0; // erro de licença inválida
                }
                
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return 0;
            }
        }
        /// <summary>
        /// Same decryption and split as validaLicencaLogin, for a session that is already logged
        /// in. It returns the remaining minutes only when the window has started and minutos is
        /// positive, and 0 in every other case.
        /// </summary>
        public int validaLicencaLogado(int userID)
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = "select desloga,if(minutos is null,0,minutos) as minutos from " +
                                    "(select if(data_login < now(), 1, 0) as desloga, round(TIME_TO_SEC(TIMEDIFF(data_logout, now()))/60) as minutos from ( " +
                                    "select substring(validade, 1, 19) as data_login, substring(validade, 21) as data_logout from ( " +
                                    "select AES_DECRYPT(validade, concat('online|',usuarioID,'|',usuario)) as validade from usuarios where usuarioID = " + userID + ") t) t2) t3;";
                OdbcDataReader dados = cmd.ExecuteReader();

                if (!dados.Read())
                {
                    conn.Close();
                    return 0;
                }
                int minutos = Convert.ToInt32(dados["minutos"].ToString());
                int desloga = Convert.ToInt32(dados["desloga"].ToString());
                
                // Once the logout time has passed, TIMEDIFF is negative. For example, 5 minutes
                // past logout gives minutos=-5, and the method returns 0. If the value cannot be
                // decrypted, the dates are null, desloga is 0 and the result is also 0.
                if (desloga == 1 && minutos > 0)
                {
                    //retorna o tempo de licença em minutos.
                    conn.Close();
                    return minutos;
                }
                else
                {
                    conn.Close();
                    return 0;
                }

            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return 0;
            }
        }
        /// <summary>
        /// Returns the imagem column of the first logos row with sel = 1, as a string. It returns
        /// an empty string when no row is selected or on error.
        /// </summary>
        public string retornaLogo()
        {
            try
            {
                Http http = new Http();
                using OdbcConnection conn = new OdbcConnection();
                OdbcCommand cmd = new OdbcCommand();
                string stringConn = "Driver={MySQL ODBC 5.1 Driver};Server=" + http.getServidor() + ";Database=admfirewall;uid=admfirewall;pwd=CHANGE_ME;";
                conn.ConnectionString = stringConn;
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandText = "select imagem from logos where sel = 1";
                OdbcDataReader dados = cmd.ExecuteReader();

                if (!dados.Read())
                {
                    conn.Close();
                    return "";
                }
                // Only the first row is read, so if several rows have sel = 1, the one returned
                // depends on the order MySQL returns them in.
                string imagem = dados.GetString(0);
                conn.Close();
                return imagem;
            }
            catch (System.Exception erro)
            {
                Console.WriteLine("Erro encontrado: " + erro);
                return "";
            }
        }
    }
}
