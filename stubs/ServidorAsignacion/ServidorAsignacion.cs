// Reemplazo del servidor de asignación de cuentas contables del ERP (uriServer), que no se puede tener aquí.
// Escucha en esta máquina, toma POST /api/Connection_Detail con un arreglo JSON de detalles de conexión,
// los guarda mientras corre, imprime cada uno y contesta 200 con cuántos guarda; otro cuerpo 400, otra dirección 404.
// Uso: dotnet run --project stubs/ServidorAsignacion -- <puerto>   (uriServer: http://localhost:<puerto>/api/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ServidorAsignacion
{
    public class Servidor
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Detalles de conexión recibidos mientras corre el servidor
        /// </summary>
        public List<JsonElement> Conexiones { get; } = new List<JsonElement>();

        public Servidor(int puerto)
        {
            listener.Prefixes.Add("http://localhost:" + puerto + "/");
            listener.Start();
            Task.Run(Atender);
        }

        public void Detener()
        {
            listener.Close();
        }

        private void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                int status = 404;
                string respuesta = "No existe " + context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/api/Connection_Detail")
                {
                    try
                    {
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        JsonElement[] detalles = JsonSerializer.Deserialize<JsonElement[]>(body);
                        lock (Conexiones)
                        {
                            foreach (JsonElement detalle in detalles)
                            {
                                Conexiones.Add(detalle);
                                Console.WriteLine("Conexión recibida: " + JsonSerializer.Serialize(detalle));
                            }
                            respuesta = Conexiones.Count.ToString();
                        }
                        status = 200;
                    }
                    catch (Exception e)
                    {
                        status = 400;
                        respuesta = "Se esperaba un arreglo JSON: " + e.Message;
                    }
                }

                byte[] bytes = Encoding.UTF8.GetBytes(respuesta);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            new Servidor(int.Parse(args[0]));
            Console.WriteLine("Servidor de asignación escuchando en http://localhost:" + args[0] + "/api/Connection_Detail");
            Console.WriteLine("Ctrl+C para detener");
            Task.Delay(-1).Wait();
        }
    }
}
