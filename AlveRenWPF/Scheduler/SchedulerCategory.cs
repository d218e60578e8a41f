/*
 * Holds the text and image shown for one scheduler category as a bindable object. The four text
 * and image properties raise PropertyChanged under their own name whenever they are set, so a
 * bound view picks up the new value; Tag and Seleccionado are plain properties that raise nothing.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace AlveRen.WPF.Scheduler
{
    public class SchedulerCategory : INotifyPropertyChanged
    {
        private string _Titulo;
        private string _Descripcion;
        private string _Subtitulo;
        private ImageSource _Imagen;
        public string Titulo
        {
            get { return _Titulo; }
            set
            {
                _Titulo = value;
                // The event fires on every assignment, even when the new value equals the old one.
                RaisePropertyChangedEvent("Titulo");
            }
        }

        public string Subtitulo
        {
            get { return _Subtitulo; }
            set
            {
                _Subtitulo = value;
                RaisePropertyChangedEvent("Subtitulo");
            }
        }

        public string Descripcion
        {
            get { return _Descripcion; }
            set
            {
                _Descripcion = value;
                RaisePropertyChangedEvent("Descripcion");
            }
        }

        public ImageSource Imagen
        {
            get { return _Imagen; }
            set
            {
                _Imagen = value;
                RaisePropertyChangedEvent("Imagen");
            }
        }

        /// <summary>
        /// Setting Tag raises no PropertyChanged event.
        /// </summary>
        public object Tag { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // PropertyChanged is null until a handler subscribes, so this check skips raising it
            // instead of throwing.
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Starts as false and, like Tag, changes without notifying bindings.
        /// </summary>
        public bool Seleccionado { get; set; } = false;
    }
}
