/*
 * Shared helpers for the binding tests. Ui queues each test's Windows Forms work onto one
 * background STA thread that uses the invariant culture, waits up to 20 seconds for it, and
 * rethrows any failure on the caller. TestForm counts DataContext changes. RelayCommand counts
 * executions and raises CanExecuteChanged whenever Enabled is set. ViewModel raises
 * PropertyChanged on every set, rejects a negative Count and reports an empty Name through
 * IDataErrorInfo.
 */
extern alias lib;

using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using lib::SELVEREN.CFMvvm.Binding;
using ICommand = lib::System.Windows.Input.ICommand;

namespace SELVEREN.Tests.Binding
{
    /// <summary>Runs all Windows Forms work of these tests on one thread, with a timeout.</summary>
    internal static class Ui
    {
        /// <summary>
        /// Filled by Run from any test thread and drained in order by the single UI thread, so UI
        /// work from different tests never overlaps.
        /// </summary>
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() =>
            {
                // Invariant culture makes number text such as "2.25" parse and print with a dot,
                // whatever the machine settings are.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                foreach (var action in Queue.GetConsumingEnumerable())
                    action();
            });
            // Background, so the consumer loop, which never ends, does not keep the test process
            // alive.
            thread.IsBackground = true;
            // Windows Forms expects a single-threaded apartment on the thread that creates its
            // controls.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action action)
        {
            // Any exception is caught on the UI thread and handed back here, so a failing test
            // does not end the shared thread.
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(20)))
                    throw new TimeoutException("The UI action did not finish.");
            }
            // ExceptionDispatchInfo rethrows the original exception with its stack trace, so
            // assertion failures point at the test code.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Processes the pending messages a few times, so BeginInvoke'd work runs.</summary>
        public static void Pump()
        {
            // Five passes with a 10 ms pause each give posted work about 50 ms and several chances
            // to run.
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }

    public class TestForm : BindingForm
    {
        public int DataContextChanges;

        /// <summary>
        /// Counts each change, so a test can check how many times the DataContext changed.
        /// </summary>
        protected override void OnDataContextChanged()
        {
            DataContextChanges++;
        }
    }

    public class RelayCommand : ICommand
    {
        private bool _enabled = true;

        public int Executed;
        public object LastParameter;

        public event EventHandler CanExecuteChanged;

        public bool Enabled
        {
            get { return _enabled; }
            // The event is raised on every set, even when the value does not change, so bound
            // controls recheck CanExecute each time.
            set
            {
                _enabled = value;
                var handler = CanExecuteChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The parameter is ignored; only the Enabled flag decides.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _enabled;
        }

        public void Execute(object parameter)
        {
            Executed++;
            LastParameter = parameter;
        }
    }

    /// <summary>A view-model with a field per property; Set raises PropertyChanged.</summary>
    public class ViewModel : lib::SELVEREN.CFMvvm.Resco.ControlViewModel, INotifyPropertyChanged, IDataErrorInfo
    {
        private string _name;
        private string _title;
        private double _height;
        private bool _active;
        private bool? _flag;
        private object _selected;
        private object _people;
        private RelayCommand _save = new RelayCommand();

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return _name; } set { Set(ref _name, value); } }
        public string Title { get { return _title; } set { Set(ref _title, value); } }
        public double Height { get { return _height; } set { Set(ref _height, value); } }
        public bool Active { get { return _active; } set { Set(ref _active, value); } }
        public bool? Flag { get { return _flag; } set { Set(ref _flag, value); } }
        public object Selected { get { return _selected; } set { Set(ref _selected, value); } }
        public object People { get { return _people; } set { Set(ref _people, value); } }
        public RelayCommand Save { get { return _save; } set { Set(ref _save, value); } }

        /// <summary>Throws on a negative value, as a validating setter does.</summary>
        public int Count
        {
            get { return _count; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", "Count must not be negative");
                Set(ref _count, value);
            }
        }

        private int _count;

        /// <summary>
        /// Always null, so the object as a whole never reports an error.
        /// </summary>
        public string Error { get { return null; } }

        public string this[string columnName]
        {
            // Only the Name column has a rule: a null or empty name gives the error text, and
            // every other column gives null.
            get { return columnName == "Name" && string.IsNullOrEmpty(_name) ? "Name is required" : null; }
        }

        /// <summary>
        /// Raises PropertyChanged on every call, even when the value does not change;
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            field = value;
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
