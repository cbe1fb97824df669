using System;
using System.Collections;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// A list of parameters
  /// </summary>
  public class ParameterList
  {
    #region Private, Internal - Variables

    private readonly List<BaseExpression> _members;

    private readonly BaseExpression _container;

    #endregion

    #region Private, Internal - Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="container"></param>
    /// <remarks>
    /// 	<para><font class="DefaultStyle">Use this </font>
    /// 	</para>
    /// </remarks>
    internal ParameterList(BaseExpression container)
      :this(container,0)
    {}

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="container"></param>
    /// <param name="startingSize"></param>
    /// <remarks>
    /// 	<para><font class="DefaultStyle">Use this </font>
    /// 	</para>
    /// </remarks>
    internal ParameterList(BaseExpression container, int startingSize )
    {
      _members = new List<BaseExpression>(startingSize);
      _container = container;
    }
    #endregion

    #region Public - Functions
    /// <summary>
    /// Adds an underlying parameter.
    /// </summary>
    /// <param name="parameter">Parameter to add to list.</param>
    /// <returns>The parameter position in the list.</returns>
    public int Add(BaseExpression parameter)
    {
      // The index passed before the add is the slot the parameter will take, so both notifications
      // see the same index.
      OnSet(_members.Count, null, parameter);
      _members.Add(parameter);
      OnSetComplete(_members.Count - 1, null, parameter);
      return _members.Count - 1;
    }

    /// <summary>
    /// Inserts the specified index.
    /// </summary>
    /// <param name="key">The index.</param>
    /// <param name="parameter">The parameter.</param>
    public void Insert(int key, BaseExpression parameter)
    {
      OnSet(key, null, parameter);
      _members.Insert(key, parameter);
      OnSetComplete(key, null, parameter);
    }

    #endregion
    #region public, internal - Properties

    #region public - Properties
    /// <summary>
    /// Gets/sets the underlying parameter at the specified index.
    /// </summary>
    /// <param name="key">Zero-based start index of element to get/set.</param>
    /// <returns>Underlying parameter.</returns>
    /// <remarks>
    /// 	<para>
    /// If the parameter to set is <c>null</c>, this operation just returns without modifying the filter.
    /// </para>
    /// 	<para>To remove a parameter use <c>RemoveAt()</c> method.</para>
    /// </remarks>
    public BaseExpression this[int key]
    {
      get
      {
        // Out-of-range reads return null instead of throwing.
        if ((key >=0) && ( _members.Count > key ))
          return _members[key];
        
			  return null;
      }
      set
      {
        // Unlike the getter, the setter throws for an index out of range.
        BaseExpression old = _members[key];
        OnSet(key, old, value);
        _members[key] = value;
        // The previous expression is captured before the slot is overwritten, so the completion
        // hook receives it as the "old" argument.
        OnSetComplete(key, old, value);
      }
    }
    #endregion
    #endregion

    #region internal - Functions
    /// <summary>
    /// Removes the element at the specified index.
    /// </summary>
    /// <param name="key">Zero-based start index of element to remove.</param>
    public void RemoveAt(int key)
    {
      // The removed expression is captured first so both notifications can receive it after the
      // slot is gone.
      BaseExpression o = _members[key];
      OnSet(key, o, null);
      _members.RemoveAt(key);
      OnSetComplete(key, o, null);
    }

    #endregion

    #region Public - Properties

    /// <summary>
    /// Gets the number of elements actually contained in the container.
    /// </summary>
    /// <value>The count.</value>
    /// <remarks>
    /// 	<para><font class="DefaultStyle">Use this </font>
    /// 	</para>
    /// </remarks>
    public int Count
    {
      get
      {
        return _members.Count;
      }
    }
    #endregion

    #region Public - Functions
    /// <summary>
    /// Gets the enumerator.
    /// </summary>
    /// <returns></returns>
    public IEnumerator<BaseExpression> GetEnumerator()
    {
      return _members.GetEnumerator();
    }

    #endregion

    #region Private - Functions

    /// <summary>
    /// Called when [set].
    /// </summary>
    /// <param name="number">The number ou parameter to be set.</param>
    /// <param name="oldExpression">The old expression.</param>
    /// <param name="newExpression">The new expression.</param>
    private void OnSet(int number, BaseExpression oldExpression, BaseExpression newExpression)
    {
      // The container must not be null; every change goes through it.
      _container.OnParameterSet(number, oldExpression, newExpression);
    }


    /// <summary>
    /// Called when [set].
    /// </summary>
    /// <param name="number">The number of parameter to be set.</param>
    /// <param name="oldExpression">The old expression.</param>
    /// <param name="newExpression">The new expression.</param>
    private void OnSetComplete(int number, BaseExpression oldExpression, BaseExpression newExpression)
    {
      _container.OnParameterSetComplete(number, oldExpression, newExpression);
    }
    #endregion
  }
}
