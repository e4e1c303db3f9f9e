// Ejemplo: hace la parte del host talnoza.Devkron y nada más.
// Uso: dotnet run --project example -- <rubros|departamentos> <pk_contable> <ids> <filas JSON> <uriServer>
using System;
using talnoza.SE.ERP.Backend.Contabilidad;

Utilidades plugin = new Utilidades { uriServer = args[4], Selecciones = args[3] };
int pk_contable = int.Parse(args[1]);
bool resultado = args[0] == "rubros"
    ? plugin.RelCTaRubros(pk_contable, args[2])
    : plugin.ReclCtaDepartamentos(pk_contable, args[2]);
Console.WriteLine("Resultado: " + resultado);
