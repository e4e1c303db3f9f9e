using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

using talnoza.Devkron;
using System.Text.Json;

namespace talnoza.SE.ERP.Backend.Contabilidad
{
    public partial class Utilidades
    {
        private static readonly HttpClient client = new HttpClient();

        #region Metodos auxiliares

        /// <summary>
        /// Define los parametros de la ejecución fuera del host con el usuario de depuración
        /// </summary>
        private void DebugParameters()
        {
            Session = DebugUser;
            Connection = "User ID=" + DebugUser + ";Password=" + DebugPWD;

            // La contraseña no se imprime
            tPrint("Parametros de depuración - Usuario: " + DebugUser + ", Servidor: " + uriServer);
        }

        /// <summary>
        /// Arma un detalle de conexión por cada id de la lista, relacionando la cuenta con ese id
        /// </summary>
        /// <param name="pk_contable">Cuenta contable</param>
        /// <param name="ids">Lista de ids tal como la entrega el host: "5,6,7"</param>
        /// <param name="connection_details"></param>
        /// <param name="pk_conexion">Conexión a la que pertenecen los detalles</param>
        /// <param name="log"></param>
        private void MapConnections(int pk_contable, string ids, out List<Dictionary<string, JsonElement>> connection_details, int pk_conexion, PluginLogManagerV2 log)
        {
            // Un id que no es número lanza aquí y termina en el catch del trabajo
            connection_details = ids.Split(',').Select(id => new Dictionary<string, JsonElement>
            {
                { "pk_conexion", JsonSerializer.SerializeToElement(pk_conexion) },
                { "pk_contable", JsonSerializer.SerializeToElement(pk_contable) },
                { "pk_relacionado", JsonSerializer.SerializeToElement(int.Parse(id)) }
            }).ToList();

            foreach (Dictionary<string, JsonElement> detail in connection_details)
                log.addDetail(new KeyValuePair<string, JsonElement>("Connection_Detail", JsonSerializer.SerializeToElement(detail)));
        }

        /// <summary>
        /// Envía el payload como JSON al servidor. Si no hay conexión o el servidor contesta con error
        /// lanza una excepción con el mensaje del log, para que el trabajo la reporte.
        /// </summary>
        private HttpResponseMessage SendHttpRequest(HttpMethod method, string uri, string payload, out string error, PluginLogManagerV2 log)
        {
            error = "";
            HttpResponseMessage response;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(method, uri)
                {
                    Content = new StringContent(payload, Encoding.UTF8, "application/json")
                };
                response = client.Send(request);
            }
            catch (Exception e)
            {
                throw new Exception(log.errorMessageServerConnection, e);
            }

            if (!response.IsSuccessStatusCode)
            {
                error = response.Content.ReadAsStringAsync().Result;
                log.set("Respuesta", (int)response.StatusCode + " " + error);
                throw new Exception(log.errorMessageDB);
            }
            return response;
        }
        #endregion
    }
}
