/*
 * Ties the end of a thread to a form. The form is passed to the constructor and subscribed to
 * through the MainForm setter. When that form's handle is destroyed, the subscription is dropped
 * and OnMainFormClosed routes through ExitThreadCore to raise ThreadExit once. ExitThread raises
 * the same event on demand. Dispose disposes the form if needed and detaches it.
 */
#region Using Directives

using System;
using System.Windows.Forms;

#endregion

namespace SELVEREN.CFX.System.Windows.Forms
{
    public class ApplicationContext : IDisposable
    {
        /// <summary>
        /// Assigned only through MainForm, so the HandleDestroyed subscription always matches the
        /// form held here.
        /// </summary>
        Form _form;
        EventHandler threadExit;

        #region Instance Constructors/Destructors

        public ApplicationContext(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            this.MainForm = form;
        }

        ~ApplicationContext()
        {
            this.Dispose(false);
        }

        #endregion

        #region Instance Events

        /// <summary>
        /// Add and remove lock this instance; RaiseExitThread reads the delegate without that lock.
        /// </summary>
        public event EventHandler ThreadExit
        {
            [global::System.Runtime.CompilerServices.MethodImpl( global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            add 
            {
                threadExit += value;
            }

            [global::System.Runtime.CompilerServices.MethodImpl( global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            remove 
            {
                threadExit -= value;
            }
        }

        #endregion

        #region Instance Properties

        public Form MainForm
        {
            get
            {
                return _form;
            }
            private set
            {
                // Unhooks the previous form first, so a form that has been replaced can no longer
                // raise ThreadExit.
                if (_form != null)
                {
                    _form.HandleDestroyed -= this.WhenFormHandleIsDestroyed;
                }

                _form = value;

                if (_form != null)
                {
                    _form.HandleDestroyed += this.WhenFormHandleIsDestroyed;
                }
            }
        }

        #endregion

        #region Instance Methods

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void ExitThread()
        {
            this.ExitThreadCore();
        }

        // Disposes all resources used by this instance of the ApplicationContext class.
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false, so that path never touches the form.
            if (!disposing || this.MainForm == null)
            {
                return;
            }

            if (!this.MainForm.IsDisposed)
            {
                this.MainForm.Dispose();
            }

            // Clearing through the setter also removes the HandleDestroyed handler.
            this.MainForm = null;
        }

        protected virtual void OnMainFormClosed(object sender, EventArgs e)
        {
            this.ExitThreadCore();
        }

        protected void ExitThreadCore()
        {
            this.RaiseExitThread();
        }

        void RaiseExitThread()
        {
            // Reading the delegate into a local means a concurrent removal cannot null it between
            // the check and the call.
            EventHandler handler = threadExit;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        void WhenFormHandleIsDestroyed(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            if (form.RecreatingHandle)
            {
                return;
            }

            // The handler detaches itself, so a later handle destruction on the same form raises
            // nothing more.
            form.HandleDestroyed -= this.WhenFormHandleIsDestroyed;
            this.OnMainFormClosed(sender, e);
        }

        #endregion
    }
}
