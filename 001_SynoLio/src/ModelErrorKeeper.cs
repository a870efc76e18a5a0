/*
 * Keeps the model's error list and reports every addition and removal through CollectionChanged,
 * handing listeners the affected errors. Access to the list is locked, but events are raised after
 * the lock is released, and readers get copies. Runtime warnings are filtered out on entry unless
 * AcceptsRuntimeWarnings is on, and turning that flag off purges the warnings already held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace SynoLio
{
 public class ModelErrorKeeper : INotifyCollectionChanged
  {
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    private readonly List<VModelError> _errorList;
    public event EventHandler ExtraWarnings;
    /// <summary>
    /// Defaults to false, so runtime warnings are dropped until a caller enables them.
    /// </summary>
    public bool AcceptsRuntimeWarnings {
      get { return _acceptsRuntimeWarnings; }
      set
      {
        _acceptsRuntimeWarnings = value;
        if (!_acceptsRuntimeWarnings)
        {
          ClearErrorsWhere(IsRuntimeWarning);
        }
      }
    }

    public ModelErrorKeeper()
    {
      _errorList = new List<VModelError>();
    }

    private bool IsRuntimeWarning(VModelError error)
    {
      // A runtime warning is a VModelRuntimeError with Warning severity; errors of any other
      // severity always pass the filter.
      return error is VModelRuntimeError && error.Severity == VErrorStatus.Warning;
    }

    private bool _acceptsRuntimeWarnings;

    public void Add(VModelError error)
    {
      if (!AcceptsRuntimeWarnings && IsRuntimeWarning(error))
        return;

      lock(_errorList)
        _errorList.Add(error);

      var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, error);
      if (CollectionChanged != null)
        CollectionChanged(this, e);
    }

    /// <summary>
    /// Only raises ExtraWarnings; nothing is stored in the list.
    /// </summary>
    public void CountExtraWarning(EventArgs e)
    {
      if (ExtraWarnings != null)
        ExtraWarnings(this, e);
    }

    /// <summary>
    /// This method adds a list of errors.
    /// </summary>
    /// <param name="errors">List of errors to be added.</param>
    public void AddRange(IEnumerable<VModelError> errors)
    {
      if (!AcceptsRuntimeWarnings)
        errors = errors.Where(err => !IsRuntimeWarning(err));
      // An empty batch, or one that held only filtered warnings, changes nothing and raises no
      // event.
      if(!errors.Any())
        return;

      lock(_errorList)
        _errorList.AddRange(errors);
      var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, errors.ToList());
      if (CollectionChanged != null)
        CollectionChanged(this, e);
    }

    /// <summary>
    /// This method clears all the errors that belong to the specified error type.
    /// </summary>
    public void ClearErrorsOfType<T>() where T : VModelError
    {
      // Matches are taken from a snapshot and then removed under a second lock. Nothing is raised
      // when none match.
      var errorsToClear = ErrorsOfType<T>().ToList();
      if (errorsToClear.Any())
      {
        lock(_errorList)
        {
          foreach (var error in errorsToClear)
          {
            _errorList.Remove(error);
          }
        }

        var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, errorsToClear);
        if (CollectionChanged != null)
          CollectionChanged(this, e);
      }
    }

    /// <summary>
    /// This method clears all the errors that match the specified condition.
    /// </summary>
    public void ClearErrorsWhere(Func<VModelError, bool> condition)
    {
      // Uses the same snapshot-then-remove pattern as ClearErrorsOfType; the condition runs on the
      // copy from AllErrors, outside the lock.
      var errorsToClear = AllErrors.Where(condition).ToList();
      if (errorsToClear.Any())
      {
        lock(_errorList)
        {
          foreach (var error in errorsToClear)
          {
            _errorList.Remove(error);
          }
        }

        var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, errorsToClear);
        if (CollectionChanged != null)
          CollectionChanged(this, e);
      }
    }

    public void Remove(VModelError error)
    {
      bool removed;
      lock(_errorList)
        removed = _errorList.Remove(error);

      // Raises Remove only when the error was actually in the list.
      if (removed)
      {
        var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, error);
        if (CollectionChanged != null)
          CollectionChanged(this, e);
      }
    }

    public List<VModelError> AllErrors
    {
      get
      {
        // Returns a copy, so callers can enumerate or filter it while other threads add or remove
        // errors.
        lock(_errorList)
          return _errorList.ToList();
      }
    }

    public List<T> ErrorsOfType<T>() where T : VModelError
    {
      lock(_errorList)
        return _errorList.OfType<T>().ToList();
    }

   
  }
}
