/*
 * Holds the shared state of a schema entity: its ID, name, internal-type flag, description,
 * per-language display names and descriptions, culture info and meta info. An entity is built in
 * one of two ways. It is either built detached from an ID and name, with the name checked, or
 * built from a BasicSchemaPublicClass plus a builder and a manager, whose values are copied in
 * before the abstract Initialize runs. While an internal object is attached, change flags come
 * from it and edits or reverts are sent to the builder as commands. While detached, a description
 * edit only updates the field and reverts do nothing.
 */
using System;
using System.Diagnostics;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;
using talnerex.SPS.DataLayer.Schema.Command;

namespace talnerex.SPS.DataLayer.Schema {
	[DebuggerDisplay("Name={_name}")]
	public abstract class SPSBase : ISPSBase {

		private String _name;
		private Guid _id;
		private InternalType _isInternalType;
		
		private readonly DescriptionLanguageIndexer _descriptionLanguageIndexer;
		internal DisplayNameLanguageIndexer DisplayNameIndexer;

		/// <summary>
		/// The attached schema object; null means detached, which makes the change flags false,
		/// InternalType report Unknown and property edits stay local.
		/// </summary>
		private BasicSchemaPublicClass _internalObject;
		private SchemaManager _schemaManager;
		private SchemaBuilder _schemaBuilder;
		private SPSMetaInfoCollection _metaInfo;
		private readonly SPSCultureInfoCollection _cultureInfo;
		#region NameCheck
		private readonly bool _delayNameCheck;
		#endregion

		internal abstract void Initialize();
		internal abstract void ReInit();

		private int _allowedNameLength = 0;
		internal SPSBase(Guid id, String name, InternalType isInternalType) : this(id, name, isInternalType, false) {		}


		/// <summary>
		/// The length check runs for every name, but the validity check runs only for NotInternal
		/// entities without delayed checking; both run before any field is set. Because
		/// AllowedNameLength is virtual, a derived override is already in effect here.
		/// </summary>
		internal SPSBase(Guid id, String name, InternalType isInternalType, bool delayNameCheck) {
			if (name == null) throw new ArgumentNullException("name");

			#region NameCheck

			CheckNameLength(name);
			_delayNameCheck = delayNameCheck;

			if (isInternalType == InternalType.NotInternal && !_delayNameCheck) 
			{
				if (!SchemaBuilder.IsValidName(name)) 
				{
					throw new SPSSchemaBuilderException(typeof(SPSBase), "InvalidSchemaEntityName", name);
				}
			}

			#endregion

			_name          = name;
			_id            = id;
			_isInternalType = isInternalType;
			_metaInfo      = new SPSMetaInfoCollection(this);
			_cultureInfo   = new SPSCultureInfoCollection(this);
			_descriptionLanguageIndexer = new DescriptionLanguageIndexer(this);
			DisplayNameIndexer = new DisplayNameLanguageIndexer(this);
			// Sets the culture-info collection as observer of the display-name indexer; both
			// constructors do this before any display name is added.
			DisplayNameIndexer.Observer = _cultureInfo;
		}

		/// <summary>
		/// The culture collection and indexers are created first because Initialize fills
		/// DisplayNameIndexer; meta info is created inside Initialize.
		/// </summary>
		internal SPSBase(BasicSchemaPublicClass internalObject, SchemaBuilder builder, SchemaManager manager) {
			_cultureInfo = new SPSCultureInfoCollection(this);
			_descriptionLanguageIndexer = new DescriptionLanguageIndexer(this);
			DisplayNameIndexer = new DisplayNameLanguageIndexer(this);
			DisplayNameIndexer.Observer = _cultureInfo;
			Initialize(internalObject, builder, manager);
		}

		/// <summary>
		/// Builder and manager are assigned to their fields directly rather than through the
		/// Builder and Manager setters, so ReInit is not triggered while loading. The abstract
		/// Initialize runs last, after ID, name, description, display names and meta info are in
		/// place, so overrides can read them.
		/// </summary>
		internal void Initialize(BasicSchemaPublicClass internalObject, SchemaBuilder builder, SchemaManager manager) {
			_internalObject = internalObject;
			_id = internalObject.ID;
			Name = internalObject.Name;
			_isInternalType = internalObject.IsSchemaObject;
			_description = internalObject.Description;

			#region DisplayName

			foreach (int i in internalObject.CultureValueLCIDs) 
			{
				int lcid = SPSDataEngine.Instance().GetLcidUsedToStore(i);
				// The contains check uses the storage LCID while the entry is added under culture
				// LCID i; once the indexer holds that storage LCID, later culture LCIDs mapping to
				// it are skipped.
				if (internalObject.ContainsDisplayName(i) && !DisplayNameIndexer.Contains(lcid))
				{
					DisplayNameIndexer.AddInternal(i, internalObject.GetDisplayName(i));
				}
			}

			#endregion

			_schemaBuilder = builder;
			_schemaManager = manager;

			#region MetaInfo

			// Replaced rather than cleared, so a repeated Initialize leaves only the internal
			// object's meta info.
			_metaInfo = new SPSMetaInfoCollection(this);
			foreach (SchemaMetaInfo metaInfo in internalObject.MetaInfo)
			{
				_metaInfo.AddInternal(metaInfo.Name, metaInfo.Value);
			}

			#endregion

			Initialize();

		}

		#region CheckNameLength

		/// <summary>
		/// An AllowedNameLength of zero or less disables the check; with a limit of 30, a
		/// 31-character name throws and a 30-character one passes.
		/// </summary>
		internal void CheckNameLength(String name) {
			if (AllowedNameLength > 0) 
			{
				if (name.Length > AllowedNameLength) 
				{
					throw new SPSSchemaBuilderException(typeof(SPSBase), "InvalidSchemaEntityNameLenght", name, AllowedNameLength);
				}
			}
		}

		public virtual int AllowedNameLength { get => _allowedNameLength; }

		#endregion

		#region NameCheckDelay

		internal bool DelayNameCheck => _delayNameCheck;

		#endregion


		internal SPSCultureInfoCollection CultureInfo => _cultureInfo;

		public Guid ID => _id;

		public String Name	{
			get => _name;
			internal set => _name = value;
		}

		public bool IsInternalSchema 	{
			get 
			{
				// Reads the attached object, not _isInternalType, so a detached entity reports
				// false here and Unknown below.
				if (_internalObject != null) 
				{
					return _internalObject.IsInternalSchema;
				}
				return false;
			}
		}

		public InternalType InternalType {
			get 
			{
				if (_internalObject != null) 
				{
					return _internalObject.IsSchemaObject;
				}
				return InternalType.Unknown;
			}
		}

        public SPSMetaInfoCollection SPSMetaInfo => _metaInfo;
        
        public bool MetaInfoChanged
			{
			get 
				{
				// False when detached or when ProtectionManager treats the object as a custom
				// item.
				if (_internalObject != null &&  !ProtectionManager.IsCustomItem(_internalObject)) 
				{
					return _internalObject.MetaInfoChanged;
				}
				return false;
				}
			}

		public bool DisplayNameChanged
			{
			get 
				{
				if (_internalObject != null && !ProtectionManager.IsCustomItem(_internalObject)) 
				{
					return _internalObject.DisplayNameChanged;
				}
				return false;
				}
			}

		public void RevertMetaInfoToOriginal()
			{
			// The revert command is sent only when attached, not a custom item and actually
			// changed; otherwise the call returns without effect.
			if (_internalObject != null && !ProtectionManager.IsCustomItem(_internalObject) && _internalObject.MetaInfoChanged)
				{
				Builder.ExecuteCommand(new RevertMetaInfoCommand(Manager, Builder, this));
				}
			}

		public void RevertDisplayNameToOriginal()
			{
			if (_internalObject != null && !ProtectionManager.IsCustomItem(_internalObject) && _internalObject.DisplayNameChanged)
				{
				Builder.ExecuteCommand(new RevertDisplayNameCommand(Manager, Builder, this));
				}
			}

		internal InternalType IsInternalType { 
			get => _isInternalType;
			set => _isInternalType = value;
		}


		public DescriptionLanguageIndexer DescriptionLCID
		{
			get => _descriptionLanguageIndexer;
		}

		private String _description;

		public String Description
		{
			get => _description;
			set
			{
				// Equal values return early so no command is issued; SetPropertyBase sends one
				// only when attached.
				if (_description == value)
				{
					return;
				}

				_description = value;
				SetPropertyBase();
			}
		}

		internal String InternalDisplayName {
			get => DisplayNameIndexer.CurrentValue;
			set => DisplayNameIndexer.CurrentValue = value;
		}


		internal void SetPropertyBase() {
			if (InternalObject != null) {
				Builder.ExecuteCommand(new BasePropertyChanger(Manager, Builder, this));
			}
		}

		internal BasicSchemaPublicClass InternalObject {
			get => _internalObject;
			set => _internalObject = value;
		}


		internal SchemaBuilder Builder {
			get => _schemaBuilder;
			set {
				// ReInit runs only when the reference changes, so assigning the same builder or
				// manager again does nothing.
				if (!ReferenceEquals(_schemaBuilder, value)) {
					_schemaBuilder = value;
					ReInit();
				}
			}
		}

		internal SchemaManager Manager {
			get => _schemaManager;
			set {
				if (!ReferenceEquals(_schemaManager, value)) {
					_schemaManager = value;
					ReInit();
				}
			}
		}

		/// <summary>
		/// Separate subclasses give descriptions and display names distinct types over the same
		/// LanguageIndexer behaviour.
		/// </summary>
		public class DescriptionLanguageIndexer : LanguageIndexer {
			internal DescriptionLanguageIndexer(SPSBase owner) : base(owner) { }
		}

		public class DisplayNameLanguageIndexer :  LanguageIndexer {
			internal DisplayNameLanguageIndexer(SPSBase owner) : base(owner) { }
		}
	}
}
