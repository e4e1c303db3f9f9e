// Stand-in del reporte de plugin de la plataforma talnoza.Devkron, que no se puede tener aquí:
// junta campos y detalles y los entrega al host como JSON por el tPrint del plugin.
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace talnoza.Devkron
{
    public class PluginLogManagerV2
    {
        private readonly ServicePack plugin;
        private readonly string successMessage;
        private readonly Dictionary<string, string> campos = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, JsonElement>> detalles = new List<KeyValuePair<string, JsonElement>>();

        public string errorMessageDB { get; }
        public string errorMessageServerConnection { get; }

        public PluginLogManagerV2(ServicePack plugin, string Base, string successMessage, string errorMessageDB, string errorMessageServerConnection)
        {
            this.plugin = plugin;
            this.successMessage = successMessage;
            this.errorMessageDB = errorMessageDB;
            this.errorMessageServerConnection = errorMessageServerConnection;
        }

        public void set(string key, string value)
        {
            campos[key] = value;
        }

        public void addDetail(KeyValuePair<string, JsonElement> detail)
        {
            detalles.Add(detail);
        }

        public void publish()
        {
            // El plugin solo agrega un detalle RESULT cuando termina en error
            bool error = detalles.Any(d => d.Key == "RESULT");
            plugin.tPrint(JsonSerializer.Serialize(new
            {
                Campos = campos,
                Detalles = detalles,
                Mensaje = error ? null : successMessage
            }, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }
}
