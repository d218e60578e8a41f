// Stand-in del servicio web de MilkRoad: los métodos de Methods.asmx que llama BusinessService.
using AlveRen.Sql;
using MilkRoadModel;
using Newtonsoft.Json;

namespace MilkRoadService
{
    /// <summary>
    /// Cada método corre en la transacción que abre el servicio: con DatosInvalidos no se guarda
    /// nada.
    /// </summary>
    public static class Metodos
    {
        public static Comando Ejecutar(string metodo, string json, Datos datos)
        {
            switch (metodo)
            {
                case "GuardarParametros": return GuardarParametros(Leer<List<Parametro>>(json), datos);
                case "GuardarValoresLitro": return GuardarValoresLitro(Leer<List<ValorLitro>>(json), datos);
                case "GuardarJornadaRuta": return GuardarJornadaRuta(Leer<JornadaRuta>(json), datos);
                case "GuardarAnticipoConCuotas": return GuardarAnticipoConCuotas(Leer<AnticipoInput>(json), datos);
                case "GuardarReciboPagoConDescuentos": return GuardarReciboPagoConDescuentos(Leer<ReciboPagoInput>(json), datos);
                case "GuardarPagoTransportadorConDescuentos": return GuardarPagoTransportadorConDescuentos(Leer<PagoTransportadorInput>(json), datos);
                default: return new Comando("Método desconocido: " + metodo);
            }
        }

        static T Leer<T>(string json) => JsonConvert.DeserializeObject<T>(json, Servicio.JsonMetodos);

        /// <summary>Junta los mensajes de Verificar() de cada objeto.</summary>
        static Comando Verificar(IEnumerable<object> objetos)
        {
            var comando = new Comando();
            foreach (var objeto in objetos)
                comando.AnexarComando((Comando)objeto.GetType().GetMethod("Verificar").Invoke(objeto, null));
            return comando;
        }

        /// <summary>Cada guardado agrega filas nuevas; CargarParametros lee la más nueva de cada código.</summary>
        static Comando GuardarParametros(List<Parametro> parametros, Datos datos)
        {
            var comando = Verificar(parametros);
            if (comando.TipoRespuesta != TipoRespuesta.Exito) return comando;
            foreach (var parametro in parametros)
            {
                parametro.Id = null;
                datos.Guardar(parametro);
            }
            return comando;
        }

        static Comando GuardarValoresLitro(List<ValorLitro> valores, Datos datos)
        {
            var comando = Verificar(valores);
            if (comando.TipoRespuesta != TipoRespuesta.Exito) return comando;
            foreach (var valor in valores) datos.Guardar(valor);
            return comando;
        }

        /// <summary>Una fila por ruta y día: guardar otra vez cambia su transportador y su registro.</summary>
        static Comando GuardarJornadaRuta(JornadaRuta jornada, Datos datos)
        {
            var comando = jornada.Verificar();
            if (comando.TipoRespuesta != TipoRespuesta.Exito) return comando;
            jornada.Id = datos.Escalar("SELECT Id FROM JornadaRuta WHERE Ruta = @ruta AND Fecha = @fecha",
                ("ruta", int.Parse(jornada.Ruta.Id)), ("fecha", jornada.Fecha.Date))?.ToString();
            datos.Guardar(jornada);
            return comando;
        }

        /// <summary>Guarda el anticipo y cada cuota contra él (las cuotas manuales llegan sin anticipo).</summary>
        static Comando GuardarAnticipoConCuotas(AnticipoInput entrada, Datos datos)
        {
            var comando = entrada.Anticipo.Verificar();
            if (comando.TipoRespuesta != TipoRespuesta.Exito) return comando;
            entrada.Anticipo.Id = datos.Guardar(entrada.Anticipo).ToString();
            foreach (var cuota in entrada.Cuotas) cuota.Anticipo = entrada.Anticipo;
            comando = Verificar(entrada.Cuotas);
            if (comando.TipoRespuesta != TipoRespuesta.Exito) return comando;
            foreach (var cuota in entrada.Cuotas) datos.Guardar(cuota);
            return comando;
        }

        /// <summary>
        /// El recibo toma el siguiente código de su entidad, sus recolecciones quedan ligadas a él y
        /// las cuotas descontadas se pagan.
        /// </summary>
        static Comando GuardarReciboPagoConDescuentos(ReciboPagoInput entrada, Datos datos)
        {
            var recibo = entrada.Recibo;
            var comando = recibo.Verificar();
            if (comando.TipoRespuesta != TipoRespuesta.Exito) return comando;
            if (string.IsNullOrWhiteSpace(recibo.Id))
                recibo.CodigoRecibo = SiguienteCodigo(datos, "ReciboPago", "CodigoRecibo", recibo.Entidad);
            int id = datos.Guardar(recibo);
            foreach (var recoleccion in recibo.ReciboRecolecciones ?? new List<Recoleccion>())
                datos.Escalar("UPDATE Recoleccion SET ReciboPago = @recibo WHERE Id = @id", ("recibo", id), ("id", int.Parse(recoleccion.Id)));
            AplicarDescuentos(entrada.Descuentos, "PROVEEDOR", id, recibo.FechaGenera, datos);
            return comando;
        }

        static Comando GuardarPagoTransportadorConDescuentos(PagoTransportadorInput entrada, Datos datos)
        {
            var pago = entrada.Pago;
            var comando = pago.Verificar();
            if (comando.TipoRespuesta != TipoRespuesta.Exito) return comando;
            if (string.IsNullOrWhiteSpace(pago.Id))
                pago.CodigoPago = SiguienteCodigo(datos, "PagoTransportador", "CodigoPago", pago.Entidad);
            AplicarDescuentos(entrada.Descuentos, "TRANSPORTADOR", datos.Guardar(pago), pago.FechaGenera, datos);
            return comando;
        }

        static int SiguienteCodigo(Datos datos, string tabla, string columna, Entidad entidad)
        {
            datos.Escalar("LOCK TABLE " + tabla + " IN SHARE ROW EXCLUSIVE MODE");
            return Convert.ToInt32(datos.Escalar("SELECT COALESCE(MAX(" + columna + "), 0) + 1 FROM " + tabla + " WHERE Entidad = @entidad",
                ("entidad", int.Parse(entidad.Id))));
        }

        /// <summary>
        /// Cada cuota con ValorAplicado mayor a 0 queda ligada al documento y PAGADO. Si se pagó en
        /// parte, su Valor es lo aplicado y el resto pasa a la siguiente cuota PENDIENTE del anticipo
        /// (o a una cuota nueva al final); un anticipo sin cuotas pendientes queda PAGADO.
        /// </summary>
        static void AplicarDescuentos(List<AnticipoDetalle> descuentos, string tipo, int documento, DateTime fecha, Datos datos)
        {
            foreach (var descuento in (descuentos ?? new List<AnticipoDetalle>()).Where(d => d.ValorAplicado > 0).OrderBy(d => d.NumeroCuota))
            {
                var cuota = Cuotas(datos, "AnticipoDetalle.Id = @id", ("id", int.Parse(descuento.Id))).Single();
                var anticipo = ("anticipo", (object)int.Parse(cuota.Anticipo.Id));
                datos.Guardar(new ReciboDescuento { Tipo = tipo, Valor = documento, AnticipoDetalle = cuota, ValorAplicado = descuento.ValorAplicado });

                decimal resto = cuota.Valor - descuento.ValorAplicado;
                if (resto > 0)
                {
                    cuota.Valor = descuento.ValorAplicado;
                    var siguiente = Cuotas(datos, "Anticipo = @anticipo AND Estado = 'PENDIENTE' AND Id <> @id", anticipo, ("id", int.Parse(cuota.Id)))
                        .OrderBy(c => c.NumeroCuota).FirstOrDefault()
                        ?? new AnticipoDetalle
                        {
                            Anticipo = cuota.Anticipo, ValorOriginal = 0, Estado = "PENDIENTE",
                            NumeroCuota = Cuotas(datos, "Anticipo = @anticipo", anticipo).Max(c => c.NumeroCuota) + 1
                        };
                    siguiente.Valor += resto;
                    datos.Guardar(siguiente);
                }
                cuota.Estado = "PAGADO";
                cuota.FechaPago = fecha;
                datos.Guardar(cuota);

                if (Cuotas(datos, "Anticipo = @anticipo AND Estado = 'PENDIENTE'", anticipo).Count == 0)
                    datos.Escalar("UPDATE Anticipo SET Estado = 'PAGADO' WHERE Id = @anticipo", anticipo);
            }
        }

        static List<AnticipoDetalle> Cuotas(Datos datos, string filtro, params (string nombre, object valor)[] parametros) =>
            datos.Listar(typeof(AnticipoDetalle), filtro, null, 0, parametros).ToObject<List<AnticipoDetalle>>();
    }
}
