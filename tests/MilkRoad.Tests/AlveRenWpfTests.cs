/*
 * Unit tests for two AlveRen.WPF helpers: role matching in MenuLista, and
 * TrulyObservableCollection raising a collection event when a property of one of its items
 * changes.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using AlveRen.WPF;
using Xunit;

namespace MilkRoad.Tests
{
    public class AlveRenWpfTests
    {
        [Fact]
        public void MenuAdmiteSoloLosRolesExactosDeSuLista()
        {
            var menu = new MenuLista { RolesAdmitidos = "ADMINISTRADOR,TRANSPORTADOR" };

            Assert.True(menu.ValidarRolAdmitido("TRANSPORTADOR"));
            // Matching is exact and case-sensitive, so lower case, a space after the comma, and an
            // empty role against an empty list all fail.
            Assert.False(menu.ValidarRolAdmitido("administrador"));
            Assert.False(new MenuLista { RolesAdmitidos = "ADMINISTRADOR, TRANSPORTADOR" }.ValidarRolAdmitido("TRANSPORTADOR"));
            Assert.False(new MenuLista { RolesAdmitidos = "" }.ValidarRolAdmitido(""));
        }

        class Elemento : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void Cambiar() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Valor"));
        }

        [Fact]
        public void CambioDeUnElementoLlegaComoResetHastaQueSeQuita()
        {
            var lista = new TrulyObservableCollection<Elemento>();
            var elemento = new Elemento();
            lista.Add(elemento);
            var avisos = new List<NotifyCollectionChangedAction>();
            lista.CollectionChanged += (s, e) => avisos.Add(e.Action);

            elemento.Cambiar();
            lista.Remove(elemento);
            // After Remove the collection no longer reacts to the item, so only one Reset and the
            // Remove are recorded; a third entry would mean the handler was left attached.
            elemento.Cambiar();

            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Remove }, avisos);
        }
    }
}
