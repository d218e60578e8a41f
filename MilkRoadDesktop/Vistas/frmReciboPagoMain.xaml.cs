/*
 * Lists the suppliers with their payment receipt for a chosen period and exports a consolidated
 * Excel workbook with one sheet per route. On load it fetches routes, periods and the retention
 * and FNG parameters off the UI thread, and keeps the control disabled until those parameters are
 * nonzero. Choosing a period card or a route reloads ListaProveedores and attaches to each
 * supplier the receipt stored for that period. Clicking a supplier card opens a side drawer, and
 * saving from it opens the receipt editor. The export writes stored receipt values when a receipt
 * exists and live Excel formulas when it does not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using AlveRen.WPF;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System.ComponentModel;
using OfficeOpenXml.Style;
using OfficeOpenXml;
using System.Drawing;

namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Lógica de interacción para frmReciboPagoMain.xaml
    /// </summary>
    public partial class frmReciboPagoMain : UserControl
    {
        /// <summary>
        /// Set only when a period card is clicked. CargarProveedores and ExportExcel read its
        /// dates, so a period must be chosen before either runs.
        /// </summary>
        public Periodo PeriodoActual { get; set; } = null;
        /// <summary>
        /// Replaced on every load. FiltrarLista binds a view over it, and the export splits it by
        /// route, so both always see the current route filter.
        /// </summary>
        public List<Proveedor> ListaProveedores = new List<Proveedor>();
        public List<Ruta> ListaRutas = new List<Ruta>();

        /// <summary>
        /// Guards CargarProveedores: a call that arrives while a load is in flight is dropped, not
        /// queued.
        /// </summary>
        private bool estaCargando = false;

        public frmReciboPagoMain()
        {
            InitializeComponent();
            
            // The lists must have no direct items, because Loaded later assigns ItemsSource to
            // them and WPF rejects that when Items is not empty.
            lstPeriodos.Items.Clear();
            lstProveedores.Items.Clear();

            // The supplier list stays unbound and its panel disabled until a period is picked.
            LimpiarProveedor();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The load repeats after the parameter window is confirmed, so the new parameters are
            // read again. It leaves by break on success, or by return when the user cancels.
            do
            {
                //Rutas
                this.SetCargando();
                // Every query runs through Task.Run between SetCargando and RemoveCargando, which
                // keeps the UI thread responsive.
                ListaRutas = await Task.Run(() => Consultas.GetRutas());

                //Periodos
                var periodosAnt = await Task.Run(() => Periodo.GetPeriodosPorAño(DateTime.Now.Year - 1, TipoPeriodo.Quincena));
                var periodos = await Task.Run(() => Periodo.GetPeriodosPorAño(DateTime.Now.Year));

                // Two entries of the previous year's quincena periods are added. The descending
                // sort below decides where they end up, so the insertion order does not matter.
                // Both inserts need periodosAnt to hold at least two items.
                periodos.Insert(0, periodosAnt[0]);
                periodos.Insert(0, periodosAnt[1]);
                periodos = periodos.OrderByDescending(p => p.FechaInicio).ToList();

                //Parametro
                await Task.Run(() => Parametro.CargarParametros());

                //Fin
                this.RemoveCargando();

                //Parametros no existe
                if (Parametro.ValorUmbralRetencionActual == 0 || Parametro.PorcentajeRetencion == 0 || Parametro.PorcentajeFNG == 0)
                {
                    // Disables the whole control, so nothing can be calculated with zero
                    // parameters, even if the user cancels.
                    IsEnabled = false;
                    // Loops only when the user presses OK and Wind.Mostrar returns non-null. Any
                    // other outcome returns with the control still disabled.
                    if (Mensaje.Show("Los parametros del año actual no estan definidos:\r\n\r\nUmbral de retencion: $" + Parametro.ValorUmbralRetencionActual.ToString() + "\r\nPorcentaje de retencion: " + Parametro.PorcentajeRetencion.ToString() + "%\r\nPorcentaje de FNG: " + Parametro.PorcentajeFNG.ToString() + "%\r\n\r\nPresione 'Aceptar' para ingresar los parametros ó 'Cancelar' para cerrar este mensaje.", "Parametros Invalidos", MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.OK && Wind.Mostrar(new frmParametroReg(), "Definicion de parametros", this, 500, 400, false, false, false) != null)
                        continue;
                    return;
                }

                //Menu
                cbxRuta.ItemsSource = ListaRutas;
                lstPeriodos.ItemsSource = periodos;

                // A reload also resets any supplier list shown before.
                LimpiarProveedor();

                break;
            } while (true);
        }

        private void LimpiarProveedor()
        {
            lstProveedores.ItemsSource = null;
            pnlProveedores.IsEnabled = false;
        }

        /// <summary>
        /// Builds a SQL-style filter, fetches the suppliers and the period's receipts in the
        /// background, and then matches each receipt to its supplier by Id. Example: with route
        /// value 3 selected, filtro is "(Ruta = 3)". Because filtro starts empty, the " AND "
        /// prefix is added only once a second condition exists.
        /// </summary>
        private async void CargarProveedores()
        {
            if (estaCargando == false)
            {
                estaCargando = true;
                string filtro = "";

                if (cbxRuta.SelectedValue != null)
                {
                    string valor = cbxRuta.SelectedValue.ToString();
                    filtro += (string.IsNullOrWhiteSpace(filtro) ? "" : " AND ") + $"(Ruta = {valor})";
                }

                this.SetCargando();
                ListaProveedores = await Task.Run(() => Consultas.GetProveedores(filtro));
                var recibos = await Task.Run(() => Consultas.GetRecibosPeriodo(PeriodoActual.FechaInicio, PeriodoActual.FechaFin));
                this.RemoveCargando();

                // A receipt whose supplier is not in the filtered list makes FirstOrDefault return
                // null. The assignment then throws and the empty catch skips it. Receipts for
                // suppliers on other routes are ignored this way.
                foreach (ReciboPago recibo in recibos)
                {
                    try
                    {
                        ListaProveedores.FirstOrDefault(p => p.Id == recibo.Proveedor.Id).ReciboPagoPeriodo = recibo;
                    }
                    catch { }
                }

                // The panel is enabled only after receipts are attached, so the cards show each
                // supplier's receipt state.
                FiltrarLista();
                pnlProveedores.IsEnabled = true;
                estaCargando = false;
            }
        }

        private void BtnLimpiarFiltros_Click(object sender, RoutedEventArgs e)
        {
            cbxRuta.SelectedItem = null;
            CargarProveedores();
        }

        private void Cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CargarProveedores();
        }

        /// <summary>
        /// Binds the default collection view of ListaProveedores, grouped by route name and sorted
        /// by route and then by full name. Both description lists are cleared first, because the
        /// default view belongs to the collection and would keep adding descriptions if the same
        /// list were bound again.
        /// </summary>
        private void FiltrarLista()
        {
            List<Proveedor> lstDataList = new List<Proveedor>();

            lstDataList = this.ListaProveedores;
            // Counts every supplier loaded, not only the ones visible in a group.
            lbCant.Text = "Cant. Proveedores: " + lstDataList.Count.ToString();

            //Grupos y Ordenamiento
            var view = CollectionViewSource.GetDefaultView(lstDataList);
            view.GroupDescriptions.Clear();
            view.SortDescriptions.Clear();

            view.GroupDescriptions.Add(new PropertyGroupDescription("Ruta.Nombre"));
            view.SortDescriptions.Add(new SortDescription("Ruta.Nombre", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("NombreCompleto", ListSortDirection.Ascending));

            lstProveedores.ItemsSource = view;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            pnlPrincipal.IsRightDrawerOpen = false;
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            pnlPrincipal.IsRightDrawerOpen = false;
            // pnlDerecha.Tag is set by ItmProveedor_MouseLeftButtonUp when the drawer opens, so it
            // holds the supplier shown there.
            Proveedor proveedor = (Proveedor)pnlDerecha.Tag;
            GestionarObjeto(proveedor);
        }

        /// <summary>
        /// A supplier with no receipt for the period gets a temporary one from
        /// GetReciboPagoTemporal, and it is stored on the supplier before the editor opens. After
        /// Wind.Mostrar returns, the list is reloaded so the card shows the edited receipt.
        /// </summary>
        private async void GestionarObjeto(Proveedor proveedor)
        {
            if (proveedor.ReciboPagoPeriodo == null)
            {
                this.SetCargando(null);
                proveedor.ReciboPagoPeriodo = await Task.Run(() => ReciboPago.GetReciboPagoTemporal(proveedor, PeriodoActual, 0));
                this.RemoveCargando();
            }

            var vtn = new frmReciboPagoReg()
            {
                ReciboPagoActual = proveedor.ReciboPagoPeriodo
            };

            Wind.Mostrar(vtn, "Recibo '" + proveedor.ReciboPagoPeriodo.NombreRecibo + "'", this, 600, 800, false, false, false);
            CargarProveedores();
        }

        private void ItmProveedor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each supplier card carries its Proveedor in Tag. ReciboPagoPeriodo may be null here
            // when no receipt exists yet.
            var card = sender as Card;
            var proveedor = card.Tag as Proveedor;

            // Clears the list selection, so the clicked item is not left highlighted behind the
            // drawer.
            lstProveedores.SelectedIndex = -1;
            pnlDerecha.Content = new frmReciboPagoInfo()
            {
                ReciboPagoActual = proveedor.ReciboPagoPeriodo,
                ProveedorActual = proveedor,
                PeriodoActual = this.PeriodoActual
            };
            pnlDerecha.Tag = proveedor;
            pnlPrincipal.IsRightDrawerOpen = true;
        }

        /// <summary>
        /// Resets every generated period card to the default theme brushes and then highlights the
        /// clicked one. Containers not generated yet come back null and are skipped.
        /// </summary>
        private void ItmListaPeriodo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Limpio seleccionados
            for (int count = 0; count < lstPeriodos.Items.Count; ++count)
            {
                DependencyObject dependencyObject = this.lstPeriodos.ItemContainerGenerator.ContainerFromIndex(count);
                if (dependencyObject != null)
                {
                    var cardPeriodo = Controller.FindVisualChild<Card>(dependencyObject);
                    cardPeriodo.Background = (System.Windows.Media.Brush)FindResource("MaterialDesignPaper");
                    cardPeriodo.Foreground = (System.Windows.Media.Brush)FindResource("MaterialDesignBody");
                }
            }

            //Marco seleccionado
            var card = sender as Card;
            card.Background = (System.Windows.Media.Brush)FindResource("SecondaryHueMidBrush");
            card.Foreground = (System.Windows.Media.Brush)FindResource("SecondaryHueMidForegroundBrush");
            var periodo = card.Tag as Periodo;

            // A new period makes the attached receipts stale, so the list is cleared and reloaded.
            PeriodoActual = periodo;

            LimpiarProveedor();
            CargarProveedores();
        }

        private async void BtnExportarConsolidado_Click(object sender, RoutedEventArgs e)
        {
            // The result only reports whether the user confirmed the save dialog.
            var _ = await ExportExcel();
        }

        /// <summary>
        /// Builds the workbook in memory, adds one sheet per route, sets the document properties,
        /// then saves and opens the file. Example default name: for period "X" with no route
        /// selected, it is "Consolidado X (TODAS LAS RUTAS).xlsx". With a route selected, the combo
        /// box's displayed text is used.
        /// </summary>
        private async Task<bool> ExportExcel()
        {
            //Save file dialog para seleccionar el folder de salida
            var save = new SaveFileDialog();
            save.Filter = "Documento|*.xlsx";
            save.FileName = $"Consolidado {PeriodoActual.Nombre}" + (cbxRuta.SelectedValue != null ? $" (Ruta {cbxRuta.Text})" : " (TODAS LAS RUTAS)") + ".xlsx";

            // ShowDialog returns bool?, and Value is true only when the user confirms a file name.
            if (save.ShowDialog().Value)
            {
                using var package = new ExcelPackage();

                this.SetCargando("Generando Reporte...");
                // Collections for the whole period are fetched once and shared by every route
                // sheet.
                List<Recoleccion> recolecciones = await Task.Run(() => Consultas.GetRecoleccionesPeriodo(PeriodoActual.FechaInicio, PeriodoActual.FechaFin));

                // A sheet is added only for routes that have suppliers in ListaProveedores. Sheets
                // follow the order of ListaRutas, and an export filtered by route holds only that
                // route's sheet.
                foreach (Ruta ruta in ListaRutas)
                {
                    if (ListaProveedores.Where(p => p.Ruta.Id == ruta.Id).Count() > 0)
                    {
                        var proveedoresRuta = ListaProveedores.Where(p => p.Ruta.Id == ruta.Id).ToList();
                        await AñadirHojaRuta(package, ruta, recolecciones, proveedoresRuta);
                    }
                }

                this.RemoveCargando();

                package.Workbook.Properties.Title = "Consolidado " + PeriodoActual.Nombre;
                package.Workbook.Properties.Author = "MilkRoadApp";
                package.Workbook.Properties.Comments = "Consolidado de un periodo";
                package.Workbook.Properties.Company = "DrateNor";
                package.Workbook.Properties.SetCustomPropertyValue("AssemblyName", "MilkRoadApp");

                //Guardo y muestro el archivo
                var excelFile = GetFileInfo(save.FileName);
                package.SaveAs(excelFile);
                // Opens the saved workbook once it is written.
                Process.Start(excelFile.FullName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// By default deletes an existing file at the path, so SaveAs writes a new workbook instead
        /// of touching the old one.
        /// </summary>
        public static FileInfo GetFileInfo(string file, bool deleteIfExists = true)
        {
            var fileInfo = new FileInfo(file);
            if (deleteIfExists && fileInfo.Exists)
                fileInfo.Delete();

            return fileInfo;
        }

        /// <summary>
        /// Lays out a route sheet. Row 1 holds the headers: Documento, Nombre, one column per day
        /// of the period, then Litros, Precio Litro, Total, FNG, Re. Fte. and Saldo. Supplier rows
        /// start at row 2, and after one blank row come the Total, Produccion and Diferencia rows
        /// for the daily columns.
        /// </summary>
        private async Task<bool> AñadirHojaRuta(ExcelPackage package, Ruta ruta, List<Recoleccion> recolecciones, List<Proveedor> proveedores)
        {
            int columnas = 0;
            // Both dates are inclusive. Example: a period from the 16th to the 31st gives 15 days
            // of difference plus 1, so there are 16 day columns.
            int diasPeriodo = Convert.ToInt32((PeriodoActual.FechaFin - PeriodoActual.FechaInicio).TotalDays) + 1;
            var worksheet = package.Workbook.Worksheets.Add(ruta.Nombre);
            // Plant production for the route, day by day. It fills the Produccion row, which is
            // compared against what the suppliers delivered.
            var lstProduccion = await Task.Run(() => Consultas.GetProduccionPorRutaPeriodo(ruta.Id, PeriodoActual.FechaInicio, PeriodoActual.FechaFin));

            //Encabezado tabla
            worksheet.Cells[1, ++columnas].Value = "Documento"; worksheet.Column(columnas).Width = 14;
            worksheet.Cells[1, ++columnas].Value = "Nombre"; worksheet.Column(columnas).Width = 33;
            // Day headers are day-of-month numbers, so a period that crosses a month boundary
            // shows something like 30, 31, 1.
            for (int count = 0; count < diasPeriodo; ++count)
                worksheet.Cells[1, ++columnas].Value = Convert.ToInt32(PeriodoActual.FechaInicio.AddDays(count).ToString("dd"));

            worksheet.Cells[1, ++columnas].Value = "Litros"; worksheet.Column(columnas).Width = 10;
            worksheet.Cells[1, ++columnas].Value = "Precio Litro"; worksheet.Column(columnas).Width = 13;
            worksheet.Cells[1, ++columnas].Value = "Total"; worksheet.Column(columnas).Width = 13;
            worksheet.Cells[1, ++columnas].Value = "FNG"; worksheet.Column(columnas).Width = 13;
            worksheet.Cells[1, ++columnas].Value = "Re. Fte."; worksheet.Column(columnas).Width = 13;
            worksheet.Cells[1, ++columnas].Value = "Saldo"; worksheet.Column(columnas).Width = 13;

            int filas = 0;

            //Recorro ruta
            foreach (Proveedor proveedor in proveedores)
            {
                // The list index plus 2 puts the first supplier on row 2, under the header. After
                // the loop, filas holds the last supplier's row.
                filas = proveedores.IndexOf(proveedor) + 2;
                int actColumnas = 0;

                //Datos y recoleciones
                worksheet.Cells[filas, ++actColumnas].Value = proveedor.IdentificacionCompleta;
                worksheet.Cells[filas, ++actColumnas].Value = proveedor.NombreCompletoAlias;

                // Day columns run from 3 to 2 + diasPeriodo. Example: with 15 days they are
                // columns 3 to 17. Their range feeds the Litros SUM formula.
                int colRecoleccionInicio = actColumnas + 1;
                int colRecoleccionFin;
                for (int contarRecol = 0; contarRecol < diasPeriodo; ++contarRecol)
                {
                    decimal litro = 0;

                    try
                    {
                        // Takes the first collection for this supplier on this date. When there is
                        // none, indexing the empty list throws, the catch runs, and the cell gets
                        // 0.
                        litro = recolecciones.Where(r => (r.Proveedor.Id == proveedor.Id && r.FechaRecoleccion.Date == PeriodoActual.FechaInicio.AddDays(contarRecol).Date)).ToList()[0].CantidadLitros;
                    }
                    catch { }

                    worksheet.Cells[filas, ++actColumnas].Value = litro;
                    worksheet.Column(actColumnas).Width = 6;
                }
                colRecoleccionFin = actColumnas;

                // When a stored receipt exists, the six money cells are fixed values. The Saldo
                // cell is filled orange for GENERADO and light green for PAGADO, and any other
                // state gets a solid fill with no colour set. Without a receipt, the row gets
                // formulas, so editing a day cell updates every total.
                if (proveedor.ReciboPagoPeriodo != null)
                {
                    worksheet.Cells[filas, ++actColumnas].Value = proveedor.ReciboPagoPeriodo.CantidadLitros;
                    worksheet.Cells[filas, ++actColumnas].Value = proveedor.ReciboPagoPeriodo.ValorLitro; worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    worksheet.Cells[filas, ++actColumnas].Value = proveedor.ReciboPagoPeriodo.ValorLitrosTotal; worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    worksheet.Cells[filas, ++actColumnas].Value = proveedor.ReciboPagoPeriodo.ValorFNG; worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    worksheet.Cells[filas, ++actColumnas].Value = proveedor.ReciboPagoPeriodo.ValorRetencion; worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    worksheet.Cells[filas, ++actColumnas].Value = proveedor.ReciboPagoPeriodo.ValorTotal; worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    worksheet.Cells[filas, actColumnas].Style.Fill.PatternType = ExcelFillStyle.Solid;

                    if (proveedor.ReciboPagoPeriodo.Estado == "GENERADO")
                        worksheet.Cells[filas, actColumnas].Style.Fill.BackgroundColor.SetColor(Color.Orange);
                    if (proveedor.ReciboPagoPeriodo.Estado == "PAGADO")
                        worksheet.Cells[filas, actColumnas].Style.Fill.BackgroundColor.SetColor(Color.LightGreen);
                }
                else
                {
                    //Calculo litros
                    worksheet.Cells[filas, ++actColumnas].Formula = "SUM(" + worksheet.Cells[filas, colRecoleccionInicio].Address + ":" + worksheet.Cells[filas, colRecoleccionFin].Address + ")";
                    //Precio litro
                    worksheet.Cells[filas, ++actColumnas].Value = await Task.Run(() => ReciboPago.GetValorLitro(new ReciboPago() { Proveedor = proveedor, PeriodoInicio = PeriodoActual.FechaInicio, PeriodoFin = PeriodoActual.FechaFin }));
                    // The Litros formula above sums this row's day columns. The price is read from
                    // ReciboPago.GetValorLitro for a throwaway receipt that carries only the
                    // supplier and the period dates.
                    worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    //Total
                    worksheet.Cells[filas, ++actColumnas].Formula = worksheet.Cells[filas, actColumnas - 2].Address + "*" + worksheet.Cells[filas, actColumnas - 1].Address;
                    // At this point actColumnas-2 is Litros and actColumnas-1 is Precio Litro, so
                    // the Total formula above is their product.
                    worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    //FNG
                    worksheet.Cells[filas, ++actColumnas].Formula = "(" + worksheet.Cells[filas, actColumnas - 1].Address + "*" + Parametro.PorcentajeFNG.ToString(CultureInfo.InvariantCulture) + ")/100";
                    // FNG is Total times PorcentajeFNG divided by 100. InvariantCulture keeps a
                    // decimal point in the formula text under comma-decimal cultures. Example:
                    // with a Total of 1000000 and a percentage of 0.75, FNG is 7500.
                    worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    //Retencion
                    worksheet.Cells[filas, ++actColumnas].Formula = "IF(" + worksheet.Cells[filas, actColumnas - 2].Address + ">=" + Parametro.ValorUmbralRetencionActual.ToString(CultureInfo.InvariantCulture) + ",((" + worksheet.Cells[filas, actColumnas - 2].Address + "*" + Parametro.PorcentajeRetencion.ToString(CultureInfo.InvariantCulture) + ")/100), 0)";
                    // actColumnas-2 is Total here because FNG sits between them. Retention applies
                    // only when Total reaches the threshold. Example: with a threshold of 1000000
                    // and 1.5%, a Total of 1200000 gives 18000 and a Total of 900000 gives 0.
                    worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    //Saldo
                    worksheet.Cells[filas, ++actColumnas].Formula = worksheet.Cells[filas, actColumnas - 3].Address + "-" + worksheet.Cells[filas, actColumnas - 2].Address + "-" + worksheet.Cells[filas, actColumnas - 1].Address;
                    // Saldo is Total minus FNG minus Re. Fte., which are the three columns to its
                    // left.
                    worksheet.Cells[filas, actColumnas].Style.Numberformat.Format = "$##,##0.00";
                    worksheet.Cells[filas, actColumnas].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    // Light coral marks suppliers with no stored receipt, whose figures are
                    // estimates made by formula.
                    worksheet.Cells[filas, actColumnas].Style.Fill.BackgroundColor.SetColor(Color.LightCoral);
                }
            }

            //Total calculos
            int filaTotal = filas;
            // Adding two leaves one blank row after the last supplier. Example: when the last
            // supplier is on row 6, the Total row is row 8.
            filaTotal++;
            filaTotal++;

            int totalCol = 0;

            totalCol++;
            // Column 1 stays empty, and each summary label goes in column 2 under Nombre.
            worksheet.Cells[filaTotal, totalCol].Value = "";
            totalCol++;
            worksheet.Cells[filaTotal, totalCol].Value = "Total:";
            worksheet.Cells[filaTotal, totalCol].Style.Font.Bold = true;
            worksheet.Cells[filaTotal, totalCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            for (int count = 0; count < diasPeriodo; ++count)
            {
                totalCol++;
                // Sums each day column over the supplier rows, from 2 to filas. The money columns
                // get no total.
                worksheet.Cells[filaTotal, totalCol].Formula = "SUM(" + worksheet.Cells[2, totalCol].Address + ":" + worksheet.Cells[filas, totalCol].Address + ")";
            }

            // The Produccion row goes directly under the Total row.
            filaTotal++;
            totalCol = 0;

            totalCol++;
            worksheet.Cells[filaTotal, totalCol].Value = "";
            totalCol++;
            worksheet.Cells[filaTotal, totalCol].Value = "Produccion:";
            worksheet.Cells[filaTotal, totalCol].Style.Font.Bold = true;
            worksheet.Cells[filaTotal, totalCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            //Litros produccion
            for (int count = 0; count < diasPeriodo; ++count)
            {
                decimal litro = 0;

                try
                {
                    // Takes the first production record for the date, or leaves 0 when there is
                    // none.
                    litro = lstProduccion.Where(p => (p.FechaProduccion.Date == PeriodoActual.FechaInicio.AddDays(count).Date)).ToList()[0].CantidadLitros;
                }
                catch { }

                totalCol++;
                worksheet.Cells[filaTotal, totalCol].Value = litro;
            }

            //Diferencia
            filaTotal++;
            totalCol = 0;

            totalCol++;
            worksheet.Cells[filaTotal, totalCol].Value = "";
            totalCol++;
            worksheet.Cells[filaTotal, totalCol].Value = "Diferencia:";
            worksheet.Cells[filaTotal, totalCol].Style.Font.Bold = true;
            worksheet.Cells[filaTotal, totalCol].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            for (int count = 0; count < diasPeriodo; ++count)
            {
                totalCol++;
                // Diferencia is Produccion minus Total for each day, meaning the row above minus
                // the row two above. Example: a production of 500 against 480 collected gives 20.
                worksheet.Cells[filaTotal, totalCol].Formula = worksheet.Cells[filaTotal - 1, totalCol].Address + "-" + worksheet.Cells[filaTotal - 2, totalCol].Address;

                // Conditional formats colour the difference green when it is zero or more and red
                // when it is negative.
                var completed = worksheet.Cells[filaTotal, totalCol].ConditionalFormatting.AddGreaterThanOrEqual();
                completed.Formula = "0";
                completed.Style.Font.Color.Color = Color.Green;
                var started = worksheet.Cells[filaTotal, totalCol].ConditionalFormatting.AddLessThan();
                started.Formula = "0";
                started.Style.Font.Color.Color = Color.Red;
            }

            //Encabezados en negrita
            using (var range = worksheet.Cells[1, 1, 1, columnas])
            {
                // After the last header, columnas holds the final column, so the whole header row
                // is bolded. Example: with 15 days that is 2 + 15 + 6 = 23 columns.
                range.Style.Font.Bold = true;
            }

            return true;
        }
    }
}
