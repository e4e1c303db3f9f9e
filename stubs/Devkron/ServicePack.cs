// Stand-in del ServicePack de la plataforma talnoza.Devkron (el host que carga y llama al plugin),
// que no se puede tener aquí: solo los miembros que llama Utilidades.
using System;
using System.Text.Json;

namespace talnoza.Devkron
{
    public class ServicePack
    {
        /// <summary>
        /// Filas seleccionadas por el usuario en la hoja 'Control de plugin', como arreglo JSON.
        /// Vacío o null: el host no entregó ninguna.
        /// </summary>
        public string Selecciones { get; set; }

        /// <summary>
        /// Último mensaje de éxito o error que recibió el host.
        /// </summary>
        public string UltimoMensaje { get; private set; }

        public JsonElement GetSelections(int hoja)
        {
            // Sin selecciones el host entrega el número -1
            return JsonSerializer.Deserialize<JsonElement>(string.IsNullOrEmpty(Selecciones) ? "-1" : Selecciones);
        }

        public void tPrint(string texto)
        {
            Console.WriteLine(texto);
        }

        public void SendSuccess(string mensaje)
        {
            UltimoMensaje = mensaje;
            Console.WriteLine("HOST - EXITO: " + mensaje);
        }

        public void SendError(string mensaje, string titulo)
        {
            UltimoMensaje = titulo + mensaje;
            Console.WriteLine("HOST - ERROR: " + UltimoMensaje);
        }
    }
}
