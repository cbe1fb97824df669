/*
 * Describes wizard steps for WizardControl. A WizardPage holds a step's id, its Position (the key
 * that navigation uses, not its list index), the path of its user control, its headers and
 * captions, and a Show flag that navigation uses to skip the step. It serializes itself field by
 * field, which lets it be kept in view state. WizardPageCollection is a typed list with linear
 * lookups by id and by position and a search for the lowest position.
 */
using System;
using System.Runtime.Serialization;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards
{
	#region WizardPage/WizardPageCollection

	[Serializable()]
	public class WizardPage : ISerializable
	{
		private Guid	_id;
        
		private bool	_show;
		private int		_position;
		private String	_userControl;
		private String	_header1;
		private String	_header2;
		private String	_userData;

		#region SPS specific
		private String _nextCaption;
		private String _backCaption;
		#endregion SPS specific
		
		#region Exposed methodes
		
		/// <summary>
		/// Gets a new id from SequentialGuid.NewSqlGuid and starts out shown; Position stays 0
		/// until it is set.
		/// </summary>
		public WizardPage()
		{
			this.ID = SequentialGuid.NewSqlGuid();
			this.Show = true;
		}
		
		public WizardPage(Guid id, int position, string userControlPath)
		{
			this.ID = id;
			this.Position = position;
			this.UserControl = userControlPath;
			this.Show = true;
		}
		#endregion
		
		#region Exposed properties

		public Guid ID
		{
			get {return _id;}
			set {_id = value;}
		}
		
		/// <summary>
		/// When false, WizardControl's Back and Next searches skip this page.
		/// </summary>
		public bool	Show
		{
			get {return _show;}
			set {_show = value;}
		}

		/// <summary>
		/// The page's place in the wizard; lookups and navigation go by this value, and
		/// WizardControl expects the values to run from 1 to the page count.
		/// </summary>
		public int	Position
		{
			get {return _position;}
			set {_position = value;}
		}

		public String	UserControl
		{
			get {return _userControl;}
			set {_userControl = value;}
		}
		
		public String	Header1
		{
			get {return _header1;}
			set {_header1 = value;}
		}
		
		public String	Header2
		{
			get {return _header2;}
			set {_header2 = value;}
		}


		public String UserData 
		{
			get 
			{
				return _userData;
			}
			set 
			{
				_userData = value;
			}
		}
		#region SPS specific
		public String NextCaption
		{
			get 
			{
				return _nextCaption;
			}
			set 
			{
				_nextCaption = value;
			}
		}

		public String BackCaption 
		{
			get 
			{
				return _backCaption;
			}
			set 
			{
				_backCaption = value;
			}
		}
		#endregion SPS specific
		#endregion
		#region De-serializing constructor

		/// <summary>
		/// Reads back exactly the keys that GetObjectData writes; a new field has to be added to
		/// both, or deserialization throws for the missing key.
		/// </summary>
		public WizardPage(SerializationInfo Info, StreamingContext Context)
		{
			this.ID = (Guid) Info.GetValue("ID", typeof(Guid));
			Show = Info.GetBoolean("Show");
			Position = Info.GetInt32("Position");
			UserControl = Info.GetString("UserControl");
			Header1 = Info.GetString("Header1");
			Header2 = Info.GetString("Header2");
			UserData = Info.GetString("UserData");
			#region SPS specific
			NextCaption = Info.GetString("NextCaption");
			BackCaption = Info.GetString("BackCaption");
			#endregion SPS specific
		}
		#endregion
		#region Implements interface ISerializable

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ID", this.ID);
			info.AddValue("Show", this.Show);
			info.AddValue("Position", this.Position);
			info.AddValue("UserControl", this.UserControl);
			info.AddValue("Header1", this.Header1);
			info.AddValue("Header2", this.Header2);
			info.AddValue("UserData", this.UserData);
			#region SPS specific
			info.AddValue("NextCaption", this.NextCaption);
			info.AddValue("BackCaption", this.BackCaption);
			#endregion SPS specific
		}
		#endregion
	}
		
	public class WizardPageCollection : System.Collections.CollectionBase 
	{
		#region Public methodes

		/// <summary>
		/// Linear search: with duplicate ids the first match in list order is returned, and null
		/// when nothing matches; FromPosition works the same way for positions.
		/// </summary>
		public WizardPage FromID(System.Guid pageID)
		{
			foreach (WizardPage page in this)
			{ 
				if(page.ID == pageID) return page;
			}
			return null;
		}

		public WizardPage FromPosition(int position)
		{
			foreach (WizardPage page in this)
			{
				if(page.Position == position) return page;
			}
			return null;
		}

        #region SPS specific

        /// <summary>
        /// Returns the page with the lowest Position, keeping the earliest one on ties because only
        /// a strictly smaller position replaces it, and null for an empty collection; positions 3,
        /// 1, 1 give the first page at 1.
        /// </summary>
        public WizardPage GetStartPage()
        {
            WizardPage startPage = null;
            foreach (WizardPage page in this)
            {
                if (startPage == null)
                {
                    startPage = page;
                }
                else
                {
                    if(startPage.Position > page.Position)
                    {
                        startPage = page;
                    }
                }
            }
            return startPage;
        }
        #endregion
		#endregion
		#region Exposed methodes
		
		public WizardPageCollection() 
		{
		}
	    
		public WizardPageCollection(WizardPage[] items) 
		{
			this.AddRange(items);
		}
		
		public WizardPageCollection(WizardPageCollection items) 
		{
			this.AddRange(items);
		}
		
		public virtual void AddRange(WizardPage[] items) 
		{
			foreach (WizardPage item in items) 
			{
				this.List.Add(item);
			}
		}
		
		public virtual void AddRange(WizardPageCollection items) 
		{
			foreach (WizardPage item in items) 
			{
				this.List.Add(item);
			}
		}

		public virtual void Add(WizardPage value) 
		{
			this.List.Add(value);
		}

		public virtual bool Contains(WizardPage value) 
		{
			return this.List.Contains(value);
		}

		public virtual int IndexOf(WizardPage value) 
		{
			return List.IndexOf(value);
		}

		public virtual void Insert(int index, WizardPage value) 
		{
			List.Insert(index, value);
		}

		public virtual WizardPage this[int index] 
		{
			get 
			{
				return (WizardPage) List[index];
			}
			set 
			{
				List[index] = value;
			}
		}

		public virtual void Remove(WizardPage value) 
		{
			List.Remove(value);
		}

		/// <summary>
		/// Hides CollectionBase.GetEnumerator with a typed enumerator, so foreach over this type
		/// yields WizardPage; Enumerator only wraps the base enumerator and casts its items.
		/// </summary>
		public virtual new Enumerator GetEnumerator() 
		{
			return new Enumerator(this);
		}
	    #endregion
		#region WizardPageCollection Enumerator
		
		public class Enumerator: System.Collections.IEnumerator 
		{
			private System.Collections.IEnumerator wrapped;
			
			public Enumerator(WizardPageCollection collection) 
			{
				this.wrapped = ((System.Collections.CollectionBase)collection).GetEnumerator();
			}

			public WizardPage Current 
			{
				get 
				{
					return (WizardPage) (wrapped.Current);
				}
			}
			
			object System.Collections.IEnumerator.Current 
			{
				get
				{
					return (WizardPage) (wrapped.Current);
				}
			}
			
			public bool MoveNext() 
			{
				return wrapped.MoveNext();
			}
			
			public void Reset() 
			{
				wrapped.Reset();
			}
		}
		#endregion
	}
	#endregion
}
