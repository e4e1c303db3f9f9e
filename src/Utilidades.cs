/*
 * Links one accounting account to other records through a remote server, with one public method
 * for each kind of link. Each method reads the user's selections, checks that the first selected
 * row's TGUID matches a fixed entity GUID (or skips that check when pk_contable is -1), and has
 * MapConnections build connection details. It then serializes those details and POSTs them to
 * uriServer + "Connection_Detail", publishes the log and reports success. Any exception is logged
 * as a red detail row and reported through SendError, and the method returns false. When Debug is
 * set, DebugParameters runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using talnoza.Devkron;
using System.Text.Json;

namespace talnoza.SE.ERP.Backend.Contabilidad
{
    public partial class Utilidades : ServicePack
    {
        #region Propiedades
        public string Application { get; set; }
        public string Connection { get; set; }
        public string Session { get; set; }

        public string uriClient { get; set; }

        /// <summary>
        /// Joined directly to "Connection_Detail" with no separator added, so any trailing slash
        /// the server path needs must already be part of this value.
        /// </summary>
        public string uriServer { get; set; }

        /// <summary>
        /// When true, each method calls DebugParameters before reading any selection.
        /// </summary>
        public bool Debug { get; set; }

        public string DebugUser { get; set; }

        public string DebugPWD { get; set; }
        #endregion

        #region Metodos

        /// <summary>
        /// Relaciona una cuenta con hijas rubros 
        /// </summary>
        /// <param name="pk_contable"></param>
        /// <param name="pkrubros"></param>
        /// <returns></returns>
        public bool RelCTaRubros( int pk_contable, string pkrubros )
        {
            // Stays false unless the whole POST path inside the try finishes.
            bool succ = false;
            // Left empty, so Base.ToUpper() adds nothing and the error prefix sent from the catch
            // reads "ERROR AL MODIFICAR EL CAMPO DE : ".
            string Base = "";   
            string successMessage = "Se relacionó la cuenta "+ pk_contable +" a los rubros " + pkrubros ;
            string errorMessageDB = "Error al relacionar la cuenta contable con los rubros, base de datos.";
            string errorMessageServerConnection = "Error al conectar al servidor de asignación de cuentas contables a rubros, revise las propiedades del plugin.";

            //GUID variables
            string strTGUID = "";
            // The TGUID that the first selected row must carry, unless pk_contable is -1.
            string strGGUID = "9C3C193B-7A37-40E2-AB7E-EEEB6299492F";

            // Created before the try so that both the success path and the catch can add to it and
            // publish it.
            PluginLogManagerV2 log = new PluginLogManagerV2(this, Base, successMessage, errorMessageDB, errorMessageServerConnection);

            try
            {
                //Define debug parameters
                if (Debug) DebugParameters();

                // GetSelections(0) reports "no selection" as a value whose text is "-1". The throw
                // below sends that case to the catch, so the method returns false.
                JsonElement selections = GetSelections(0);
                if (selections.ToString() == "-1")
                    throw new Exception("No se han encontrado selecciones realizadas por el usuario en la hoja 'Control de plugin'");
                else
                    tPrint(selections.ToString());

                tPrint("Revision Tipo - GUIDS");
                // Only the first selected row decides the type check. First() throws on an empty
                // array, and that exception is also handled by the catch.
                JsonElement row = selections.EnumerateArray().First();

                //Obtiene el GUID de la entidad que se ha seleccionado
                using (JsonDocument document = JsonDocument.Parse(row.ToString()))
                {
                    JsonElement root = document.RootElement;
                    // GetProperty throws if the row has no TGUID, which ends in the catch path.
                    JsonElement ObjectCell = root.GetProperty("TGUID");
                    strTGUID = ObjectCell.ToString();
                }

                // A pk_contable of -1 lets the call through even when the GUIDs differ.
                if (
                    //El GUID de la seleccion actual es el de la entidad esperada
                    (
                    strTGUID == strGGUID
                    )
                    ||
                    (
                    pk_contable == -1
                    )
                    )
                {

                    // pk_contable is passed in two positions. The connection_details list that
                    // MapConnections fills becomes the request body.
                    MapConnections(pk_contable, pkrubros, out List<Dictionary<string, JsonElement>> connection_details, pk_contable, log);

                    //Set Message - Print it
                    log.set("Action", "GET");

                    //Construir datos que se actualizarán en el servidor

                    var options = new JsonSerializerOptions
                    {
                        WriteIndented = true
                    };
                    // Produces an indented JSON array with one object per dictionary, each keyed
                    // by its dictionary keys.
                    string payload = JsonSerializer.Serialize(connection_details, options);

                    //Envio de datos al servidor.
                    using HttpResponseMessage response = SendHttpRequest(HttpMethod.Post, uriServer + "Connection_Detail", payload, out string error, log);

                    //Publish the report
                    log.publish();

                    //Send response
                    SendSuccess("Un mensaje de correcto uso del plugin.");

                    // Returning here skips the final return, and the log was already published
                    // above.
                    succ = true;
                    return succ;
                }
                else
                    throw new Exception("El número de durante la selección parece no pertenecer a productos, por lo que no obtiene los datos necesarios para modificar.");
            }
            catch (Exception e)
            {
                // The catch records the same "Action" value as the success path, so only the added
                // RESULT detail marks the failure.
                log.set("Action", "GET");

                //Add error detail
                KeyValuePair<string, JsonElement> detail = new KeyValuePair<string, JsonElement>("RESULT", JsonDocument.Parse("{ " +
                    "  \"Fila\": 0, " +
                    "  \"Evento\": 1, " +
                    "  \"Colores\": \"Rojo\"," +
                    "  \"Valor\": " + JsonSerializer.Serialize(e.Message) +
                    "} ").RootElement);
                // The detail carries Fila 0, Evento 1 and Colores "Rojo". Valor holds e.Message
                // through JsonSerializer.Serialize, so quotes in the message are escaped and
                // JsonDocument.Parse still gets valid JSON.
                log.addDetail(detail);

                //Publish the report
                log.publish();

                //Send error
                SendError(e.Message, "ERROR AL MODIFICAR EL CAMPO DE " + Base.ToUpper() + ": ");

                // Reached only after the error has been logged, published and sent.
                succ = false;
            }
            return succ;
        }

        /// <summary>
        /// Relaciona a un departametno contable sus ctas 
        /// </summary>      
        /// <param name="pk_contable"></param>
        /// <param name="pk_departamentos"></param>
        /// <returns></returns>
        public bool ReclCtaDepartamentos(int pk_contable, string pk_departamentos)
        {
            // Follows the same flow as RelCTaRubros, with a department GUID and department
            // messages in place of the rubros ones.
            bool succ = false;
            string Base = "";
            string successMessage = "Se relacionó la cuenta " + pk_contable + " a los departamentos " + pk_departamentos;
            string errorMessageDB = "Error al relacionar la cuenta contable con los departamentos, base de datos.";
            string errorMessageServerConnection = "Error al conectar al servidor de asignación de cuentas contables a departamentos, revise las propiedades del plugin.";

            //GUID variables
            string strTGUID = "";
            // The entity GUID that the first selected row's TGUID must match for department links,
            // unless pk_contable is -1.
            string strGGUID = "2588433F-3037-46B2-80BA-F2D11A95708E";

            PluginLogManagerV2 log = new PluginLogManagerV2(this, Base, successMessage, errorMessageDB, errorMessageServerConnection);

            try
            {
                //Define debug parameters
                if (Debug) DebugParameters();

                // A selection whose text is "-1" means nothing was selected, and the throw below
                // turns that into a false result.
                JsonElement selections = GetSelections(0);
                if (selections.ToString() == "-1")
                    throw new Exception("No se han encontrado selecciones realizadas por el usuario en la hoja 'Control de plugin'");
                else
                    tPrint(selections.ToString());

                tPrint("Revision Tipo - GUIDS");
                // Only the first selected row is checked, and an empty selection array throws in
                // First().
                JsonElement row = selections.EnumerateArray().First();

                //Obtiene el GUID de la entidad que se ha seleccionado
                using (JsonDocument document = JsonDocument.Parse(row.ToString()))
                {
                    JsonElement root = document.RootElement;
                    JsonElement ObjectCell = root.GetProperty("TGUID");
                    strTGUID = ObjectCell.ToString();
                }

                // As in RelCTaRubros, a pk_contable of -1 skips the GUID match.
                if (
                    //El GUID de la seleccion actual es el de la entidad esperada
                    (
                    strTGUID == strGGUID
                    )
                    ||
                    (
                    pk_contable == -1
                    )
                    )
                {

                    // The department keys go in the second argument, and the details come back
                    // through connection_details.
                    MapConnections(pk_contable, pk_departamentos, out List<Dictionary<string, JsonElement>> connection_details, pk_contable, log);

                    //Set Message - Print it
                    log.set("Action", "GET");

                    //Construir datos que se actualizarán en el servidor

                    var options = new JsonSerializerOptions
                    {
                        WriteIndented = true
                    };
                    // The serialized list is the body of the POST to the same "Connection_Detail"
                    // endpoint used for rubros.
                    string payload = JsonSerializer.Serialize(connection_details, options);

                    //Envio de datos al servidor.
                    using HttpResponseMessage response = SendHttpRequest(HttpMethod.Post, uriServer + "Connection_Detail", payload, out string error, log);

                    //Publish the report
                    log.publish();

                    //Send response
                    SendSuccess("Un mensaje de correcto uso del plugin.");

                    // Success is returned only after the POST call, log.publish and SendSuccess
                    // have all run without throwing.
                    succ = true;
                    return succ;
                }
                else
                    throw new Exception("El número de durante la selección parece no pertenecer a productos, por lo que no obtiene los datos necesarios para modificar.");
            }
            catch (Exception e)
            {
                log.set("Action", "GET");

                //Add error detail
                KeyValuePair<string, JsonElement> detail = new KeyValuePair<string, JsonElement>("RESULT", JsonDocument.Parse("{ " +
                    "  \"Fila\": 0, " +
                    "  \"Evento\": 1, " +
                    "  \"Colores\": \"Rojo\"," +
                    "  \"Valor\": " + JsonSerializer.Serialize(e.Message) +
                    "} ").RootElement);
                // The detail is added before publishing so that the published report contains the
                // error message.
                log.addDetail(detail);

                //Publish the report
                log.publish();

                //Send error
                SendError(e.Message, "ERROR AL MODIFICAR EL CAMPO DE " + Base.ToUpper() + ": ");

                // The exception is absorbed here, and the caller sees only false.
                succ = false;
            }
            return succ;
        }
        #endregion
    }
}
