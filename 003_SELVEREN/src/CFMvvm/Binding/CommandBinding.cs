/*
 * Connects an event source to an ICommand. EventToCommandBinding turns a callback into the event's
 * delegate type and attaches it. On each event it stores the event args, derives a parameter from
 * them and executes the command. CommandBinding holds the command and subscribes to its
 * CanExecuteChanged. On every change it re-evaluates CanExecute and sends the result to the
 * subclass handler, through the BindingManager when one is set, and to each registered trigger.
 * DetachBinding unhooks the event, then the command subscription, then clears the triggers.
 */
namespace SELVEREN.CFMvvm.Binding {
  using System;
  using System.Collections.Generic;
  using System.Windows.Input;

  public abstract class CommandBinding : IDetachableBinding {
    #region Fields

    /// <summary>
    /// Every can-execute check feeds its value to each trigger here; a trigger added twice runs
    /// twice.
    /// </summary>
    private readonly List<PropertyTrigger<bool?>> _triggers = new List<PropertyTrigger<bool?>>();

    #endregion

    #region Public Properties

    public ICommand Command { get; private set; }

    #endregion

    #region Public Methods and Operators

    public virtual void DetachBinding() {
      if (this.BindingManager != null) {
        this.BindingManager.Unregister(this);
      }
      DetachCommand();
      if (this._triggers != null) {
        this._triggers.Clear();
      }
    }
    public virtual void InvalidateCanExecute() {
      // When a manager is set but inactive, nothing is evaluated or reported; with no manager the
      // check always runs.
      if (this.BindingManager != null && !BindingManager.Active) {
        return;
      }

      if (this.Command != null) {
        bool canExecuteNow;

        try {
          // The base class has no parameter source, so CanExecute is asked with null;
          // CommandBinding<T> overrides this to pass a real parameter.
          canExecuteNow = this.Command.CanExecute(null);
        }
        catch (Exception ex) {
          BindingManager.RaiseBindingError(ex);
          return;
        }

        this.CheckCanExecute(canExecuteNow);
      }
      else {
        // With no command registered, the screen and the triggers are told the command cannot run.
        this.CheckCanExecute(false);
      }
    }

    public void AddTrigger(PropertyTrigger<bool?> propertyTrigger) {
      if (propertyTrigger == null) {
        throw new ArgumentNullException("propertyTrigger");
      }

      this._triggers.Add(propertyTrigger);
      // The new trigger is evaluated at once, through the most-derived InvalidateCanExecute, so it
      // need not wait for the next CanExecuteChanged.
      this.InvalidateCanExecute();
    }
    public void RegisterCommand(ICommand command) {
      if (command == null) {
        throw new ArgumentNullException("command");
      }

      // Unsubscribing the previous command first means a replaced command can no longer cause
      // re-evaluation, and registering the same command twice does not subscribe it twice.
      this.DetachCommand();
      this.Command = command;
      // No CanExecute evaluation happens here, so the reported state changes only on the next
      // CanExecuteChanged or InvalidateCanExecute call.
      this.Command.CanExecuteChanged += this.OnCommandCanExecuteChanged;
    }

    #endregion

    #region Properties

    internal BindingManager BindingManager { get; set; }

    #endregion

    #region Methods

    protected abstract void HandleCanExecuteChanged(bool canExecute);
    protected virtual void CheckCanExecute(bool canExecuteNow) {
      if (this.BindingManager != null) {
        // The handler is handed to BeginInvokeSafe, while the triggers below are run directly on
        // the calling thread.
        this.BindingManager.BeginInvokeSafe(
          () => {
            try {
              this.HandleCanExecuteChanged(canExecuteNow);
            }
            catch (Exception ex) {
              BindingManager.RaiseBindingError(ex);
            }
          });
      }
      else {
        try {
          this.HandleCanExecuteChanged(canExecuteNow);
        }
        catch (Exception ex) {
          BindingManager.RaiseBindingError(ex);
        }
      }

      // Each trigger's failure is reported on its own, so one faulty trigger does not stop the
      // rest.
      foreach (PropertyTrigger<bool?> trigger in this._triggers) {
        try {
          trigger.RunTriggerOnValue(canExecuteNow);
        }
        catch (Exception ex) {
          BindingManager.RaiseBindingError(ex);
        }
      }
    }
    protected virtual void ExecuteCommand() {
      if (this.Command != null) {
        this.Command.Execute(null);
      }
    }
    internal void DetachCommand() {
      if (this.Command != null) {
        this.Command.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
        this.Command = null;
      }
    }
    void OnCommandCanExecuteChanged(object sender, EventArgs e) {
      if (this.BindingManager != null && !BindingManager.Active) {
        return;
      }
      this.InvalidateCanExecute();
    }

    #endregion
  }

  public abstract class CommandBinding<T> : CommandBinding {
    #region Fields

    private readonly Func<T> _parameterFunc;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// This constructor leaves _parameterFunc null, so a subclass using it must override
    /// GetParameter, as EventToCommandBinding does.
    /// </summary>
    internal CommandBinding() { }
    protected CommandBinding(Func<T> parameterFunc) {
      if (parameterFunc == null) {
        throw new ArgumentNullException("parameterFunc");
      }

      this._parameterFunc = parameterFunc;
    }

    #endregion

    #region Public Methods and Operators

    public override void InvalidateCanExecute() {
      if (this.BindingManager != null && !BindingManager.Active) {
        return;
      }

      if (this.Command != null) {
        bool canExecuteNow;

        try {
          // The parameter is computed fresh for every CanExecute query, so it reflects the current
          // state of its source.
          canExecuteNow = this.Command.CanExecute(this.GetParameter());
        }
        catch (Exception ex) {
          BindingManager.RaiseBindingError(ex);
          return;
        }

        this.CheckCanExecute(canExecuteNow);
      }
      else {
        this.CheckCanExecute(false);
      }
    }

    #endregion

    #region Methods

    protected override void ExecuteCommand() {
      if (this.Command != null) {
        this.Command.Execute(this.GetParameter());
      }
    }
    protected virtual T GetParameter() {
      return this._parameterFunc();
    }

    #endregion
  }

  public class EventToCommandBinding<TDelegate, TEventArgs, TParam> : CommandBinding<TParam> {
    #region Fields

    private readonly Action<bool> _canExecuteChangedHandler;

    private readonly Action<TDelegate> _detachHandler;

    private readonly TDelegate _handler;

    private readonly Func<TEventArgs, TParam> _parameterFunc;

    /// <summary>
    /// Holds the args of the most recent event. Before any event fires it is default(TEventArgs),
    /// so an early CanExecute query gets parameterFunc(default).
    /// </summary>
    private TEventArgs _lastArgs;

    #endregion

    #region Methods

    void ExecuteCommand(TEventArgs eventArgs) {
      // The args are stored first because the base ExecuteCommand gets its parameter through
      // GetParameter, which reads _lastArgs; later CanExecute queries also reuse these args.
      this._lastArgs = eventArgs;
      this.ExecuteCommand();
    }
    #endregion

    #region Constructors and Destructors

    public EventToCommandBinding(
      Func<Action<TEventArgs>, TDelegate> handlerConverter,
      Action<TDelegate> attachHandler,
      Action<TDelegate> detachHandler,
      Action<bool> canExecuteChangedHandler,
      Func<TEventArgs, TParam> parameterFunc) {

      if (attachHandler == null) {
        throw new ArgumentNullException("attachHandler");
      }

      if (detachHandler == null) {
        throw new ArgumentNullException("detachHandler");
      }

      if (canExecuteChangedHandler == null) {
        throw new ArgumentNullException("canExecuteChangedHandler");
      }

      if (parameterFunc == null) {
        throw new ArgumentNullException("parameterFunc");
      }

      this._detachHandler = detachHandler;
      this._canExecuteChangedHandler = canExecuteChangedHandler;
      this._parameterFunc = parameterFunc;

      // The converted delegate is kept in _handler so that DetachBinding removes exactly the
      // instance that was attached.
      this._handler = handlerConverter.Invoke(this.ExecuteCommand);
      attachHandler(this._handler);
    }

    /// <summary>
    /// Passes Stubs&lt;bool&gt;.NoOp as the can-execute handler, so callers need not supply one.
    /// </summary>
    public EventToCommandBinding(
      Func<Action<TEventArgs>, TDelegate> handlerConverter,
      Action<TDelegate> attachHandler,
      Action<TDelegate> detachHandler,
      Func<TEventArgs, TParam> parameterFunc)
      : this(handlerConverter, attachHandler, detachHandler, Stubs<bool>.NoOp, parameterFunc) {}

    #endregion

    #region Public Methods and Operators

    public override void DetachBinding() {
      // The event is unhooked before the base detaches the command, so no further event can start
      // an execution during teardown.
      this._detachHandler(this._handler);
      base.DetachBinding();
    }

    #endregion

    #region Methods

    protected override TParam GetParameter() {
      return this._parameterFunc(this._lastArgs);
    }
    protected override void HandleCanExecuteChanged(bool canExecute) {
      if (this._canExecuteChangedHandler != null) {
        this._canExecuteChangedHandler(canExecute);
      }
    }

    #endregion
  }

  /// <summary>
  /// Pairs a binding with an object value; both are set once in the constructor.
  /// </summary>
  public class TriggerMatch {
    public TriggerMatch(IBinding binding, object value) {
      this.Binding = binding;
      this.Value = value;
    }

    #region Public Properties

    public IBinding Binding { get; private set; }

    public object Value { get; private set; }

    #endregion
  }
}
