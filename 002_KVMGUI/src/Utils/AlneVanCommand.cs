/*
 * Commands bound from the view pass two checks before they run: a permission check for the
 * command's id, resolved through the service locator, and an optional delegate predicate.
 * BaseAlneVanCommand holds the id and its permission rules, and its Execute throws when CanExecute
 * is false. AlneVanCommand wraps parameterless delegates and AlneVanCommand<T> wraps typed ones.
 * Both call base.Execute first, and because that call to CanExecute is virtual, it runs the
 * subclass's full check, predicate included.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using KVM.Protocol.PermissionSystem;
using log4net;
using CommonServiceLocator;

namespace KVM.GUI.Utils
{
    /// <summary>
    /// Marker attribute with no members.
    /// </summary>
    internal class ExcludePropertyChangedAttribute : Attribute
    {
    }

    public class BaseAlneVanCommand : ICommand, IResource
    {
        protected static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled once in the constructor by asking the permission repository for the rules of Id.
        /// </summary>
        public IEnumerable<Rule> Rules { get; }
        public string Id { get; private set; }

        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// The event fires only when this is called, so code whose conditions change must call it
        /// to make WPF read CanExecute again.
        /// </summary>
        protected internal void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, null);
        }

        public BaseAlneVanCommand(string id)
        {
            Id = id;
            Rules = ServiceLocator.Current.GetInstance<KVM.GUI.Permission.PermissionRepository>().GetRulesFor(id);
        }
        public virtual bool CanExecute(object parameter)
        {
            return ServiceLocator.Current.GetInstance<IPermissionCheck>().MayExecute(this);
        }

        public virtual void Execute(object parameter)
        {
            if (!CanExecute(parameter)) throw new Exception("Execute called even tough command can't execute...");
        }
    }
    public class AlneVanCommand : BaseAlneVanCommand
    {
        private Action _execute;
        private Func<bool> _canExecute;

        public AlneVanCommand(string id, Action execute)
            : this(id, execute, null) { }

        public AlneVanCommand(string id, Action execute, Func<bool> canExecute)
            : base(id)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecuteProp { get { return CanExecute(null); } }

        public override bool CanExecute(object parameter)
        {
            // Permission is checked first, so a denied command never calls the delegate predicate;
            // when there is no predicate, permission alone decides.
            var permOk = base.CanExecute(parameter);
            if (!permOk) return permOk;

            if (_canExecute == null) return permOk;
            return _canExecute();
        }

        public override void Execute(object parameter)
        {
            base.Execute(parameter);
            // A null delegate makes Execute log a warning and do nothing, rather than throw.
            if (_execute != null)
                _execute();
            else
                _logger.Warn("The command's execute-method is null (cmd-id: " + Id + ")");
        }

    }

    public class AlneVanCommand<T> : BaseAlneVanCommand
    {
        private Action<T> _execute;
        private Func<T, bool> _canExecute;

        public AlneVanCommand(string id, Action<T> execute)
            : this(id, execute, null) { }

        public AlneVanCommand(string id, Action<T> execute, Func<T, bool> canExecute)
            : base(id)
        {
            _execute = execute;
            _canExecute = canExecute;
        }


        public override bool CanExecute(object parameter)
        {
            var permOk = base.CanExecute(parameter);
            if (!permOk) return permOk;

            // A null parameter reaches the predicate as default(T), e.g. 0 for int, so the cast
            // below succeeds for value types.
            if (parameter == null) parameter = default(T);
            if (_canExecute == null) return permOk;
            return _canExecute((T)parameter);
        }

        public override void Execute(object parameter)
        {
            base.Execute(parameter);
            if (_execute != null)
                _execute((T)parameter);
            else
                _logger.Warn("The command's execute-method is null (cmd-id: " + Id + ")");
        }

    }
}
