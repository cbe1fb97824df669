/*
 * Plain data carriers for license operations: demand sources, fragment references, license
 * hierarchies, ownership and usage, object change sets, relation differences, software changes and
 * process progress. Most are property bags. A few compute values: RelationChanges diffs two ID
 * sequences into added and removed items, and ObjectChanges.HasChanged folds class and
 * multi-fragment changes into one flag. The collections derive from List or Dictionary and add
 * only convenience overloads or lookups, so they keep the base classes' rules on order, duplicates
 * and missing keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace talnerex.LicenseManager.BizLogic.Common.DataContracts
{
	/// <summary>
	/// Source data for one demand to be created. Each instance gets its own ID, which keys it in
	/// a LicenseDemandInfoCollection.
	/// </summary>
	public class LicenseDemandInfo
	{
		public LicenseDemandInfo()
		{
			// A fresh Guid per instance means two infos built from identical data still get
			// different keys. A caller that assigns ID itself must keep it unique within a
			// collection, because Dictionary.Add throws on a duplicate key.
			ID = Guid.NewGuid();
		}

		public Guid ID { get; set; }

		public Guid ObjectId { get; set; }

		public Guid Software { get; set; }

		public Guid Target { get; set; }

		public Guid SourceID { get; set; }

		public LicenseDemandSource Source { get; set; }

		public int CustomSource { get; set; }

		public string CustomSourceRelationName { get; set; }

		public Guid LicenseModel { get; set; }

		public Guid OU { get; set; }

		public Guid CostCenter { get; set; }

		public Guid Location { get; set; }

		public Guid AssignedUser { get; set; }

		public int Language { get; set; }

		public int Count { get; set; }

		public string CountExpression { get; set; }

		public bool RecalculateCountAutomatically { get; set; }

		public DateTime CreateDate { get; set; }

		public string Notes { get; set; }

		public bool Anonymous { get; set; }

		public bool PreventConsolidation { get; set; }

		public DemandConsolidationType ConsolidationType { get; set; }

		public DemandQualification Qualification { get; set; }

		public bool IsManualSource { get; set; }
	}

	/// <summary>
	/// Nothing ties an entry's key to the value's ID, so callers must add each info under its own
	/// ID to keep lookups by ID correct.
	/// </summary>
	public class LicenseDemandInfoCollection : Dictionary<Guid, LicenseDemandInfo>
	{
	}

	public class FragmentInfo
	{
		public FragmentInfo()
		{
		}

		/// <summary>
		/// Both constructors leave TypeId at Guid.Empty and Count at 0. Only the three-argument Add
		/// in FragmentInfoCollection sets TypeId.
		/// </summary>
		public FragmentInfo(Guid objectId, Guid fragmentId)
		{
			ObjectId = objectId;
			FragmentId = fragmentId;
		}

		public Guid ObjectId { get; set; }

		public Guid FragmentId { get; set; }

		public Guid TypeId { get; set; }

		public int Count { get; set; }
	}

	public class FragmentInfoCollection : List<FragmentInfo>
	{
		public void Add(Guid objectId, Guid fragmentId)
		{
			Add(new FragmentInfo(objectId, fragmentId));
		}

		public void Add(Guid objectId, Guid fragmentId, Guid typeId)
		{
			Add(new FragmentInfo(objectId, fragmentId) { TypeId = typeId });
		}

		public Guid[] ObjectIDs
		{
			// A new array is built on each read, in list order, with duplicates kept. Two
			// fragments of one object give that object's ID twice.
			get { return this.Select(f => f.ObjectId).ToArray(); }
		}
	}

	public class LicenseUpdateInfo
	{
		public LicenseUpdateInfo(LicenseInfo license, Guid assigmentId, int count, LicenseUpdateInfoCollection items)
		{
			License = license;
			AssigmentId = assigmentId;
			Count = count;
			// A null items argument becomes an empty collection. Since the setter is private,
			// Items is never null, and a leaf license can be walked without a null check.
			Items = items ?? new LicenseUpdateInfoCollection();
		}

		public LicenseInfo License { get; private set; }

		public Guid AssigmentId { get; private set; }

		public int Count { get; private set; }

		/// <summary>The licenses one level further down the hierarchy.</summary>
		public LicenseUpdateInfoCollection Items { get; private set; }
	}

	public class LicenseUpdateInfoCollection : List<LicenseUpdateInfo>
	{
		public void Add(LicenseInfo license, Guid assigmentId, int count, LicenseUpdateInfoCollection items)
		{
			Add(new LicenseUpdateInfo(license, assigmentId, count, items));
		}
	}

	public class LicenseInfo
	{
		/// <summary>
		/// All values are stored as given, with no checks. The setters are private, so this
		/// constructor is the only place the properties get set.
		/// </summary>
		public LicenseInfo(Guid id, Guid objectId, Guid typeId, LicenseType type, int purchasedCount, bool purchasedCountInfinite, string name, string sku, string software, string licenseModel, int availableUsageRights, bool availableUnlimited, int assignedCount, string itemID)
		{
			Id = id;
			ObjectId = objectId;
			TypeId = typeId;
			Type = type;
			PurchasedCount = purchasedCount;
			PurchasedCountInfinite = purchasedCountInfinite;
			Name = name;
			SKU = sku;
			Software = software;
			LicenseModel = licenseModel;
			AvailableUsageRights = availableUsageRights;
			AvailableUnlimited = availableUnlimited;
			AssignedCount = assignedCount;
			ItemID = itemID;
		}

		public Guid Id { get; private set; }

		public Guid ObjectId { get; private set; }

		public Guid TypeId { get; private set; }

		public LicenseType Type { get; private set; }

		public int PurchasedCount { get; private set; }

		public bool PurchasedCountInfinite { get; private set; }

		public string Name { get; private set; }

		public string SKU { get; private set; }

		public string Software { get; private set; }

		public string LicenseModel { get; private set; }

		public int AvailableUsageRights { get; private set; }

		public bool AvailableUnlimited { get; private set; }

		public int AssignedCount { get; private set; }

		public string ItemID { get; private set; }
	}

	public class LicenseObjectInfo
	{
		public LicenseObjectInfo()
		{
		}

		public LicenseObjectInfo(Guid id, Guid objectId, int count)
		{
			Id = id;
			ObjectId = objectId;
			Count = count;
		}

		public Guid Id { get; set; }

		public Guid ObjectId { get; set; }

		public int Count { get; set; }
	}

	public class LicenseObjectInfoCollection : List<LicenseObjectInfo>, ICloneable
	{
		/// <summary>A new collection holding the same items.</summary>
		public object Clone()
		{
			// The copy is shallow: it holds the same LicenseObjectInfo instances. Setting Count on
			// an item through the copy also changes it in the original; only adding or removing
			// items is independent.
			LicenseObjectInfoCollection copy = new LicenseObjectInfoCollection();
			copy.AddRange(this);
			return copy;
		}
	}

	public class LisLicenseCatalogItemInfo
	{
		public Guid ItemId { get; set; }

		public string LicenseName { get; set; }

		public string SKU { get; set; }

		public int LicenseType { get; set; }

		public int Language { get; set; }

		public Guid LicenseModelId { get; set; }

		public bool IsNoLicense { get; set; }

		public Guid SoftwareId { get; set; }

		public string SoftwareName { get; set; }

		public Guid SoftwareTemplateId { get; set; }

		public DataSource DataSource { get; set; }
	}

	public class LisLicenseCatalogItemInfoCollection : List<LisLicenseCatalogItemInfo>
	{
		public bool Contains(Guid itemId)
		{
			// A linear scan on ItemId. This overload sits beside List.Contains(item), which
			// compares whole items by reference because the class does not override Equals.
			return this.Any(i => i.ItemId == itemId);
		}
	}

	public class LicenseTargetOwner
	{
		public LicenseTargetOwner(LicenseObjectInfo info, LicenseOwner owner, int quantity)
		{
			Info = info;
			Owner = owner;
			Quantity = quantity;
		}

		public LicenseObjectInfo Info { get; private set; }

		public LicenseOwner Owner { get; private set; }

		/// <summary>
		/// Quantity is the only property here that can change after construction.
		/// </summary>
		public int Quantity { get; set; }
	}

	public class LicenseTargetOwnerCollection : List<LicenseTargetOwner>
	{
		public void Add(LicenseObjectInfo info, LicenseOwner owner, int quantity)
		{
			Add(new LicenseTargetOwner(info, owner, quantity));
		}
	}

	public class ApplicationEntry
	{
		public string Name { get; set; }

		public string Version { get; set; }

		public string Publisher { get; set; }

		public int LCID { get; set; }

		public bool IsOs { get; set; }

		public string CreatedBy { get; set; }

		public ApplicationDetectionType DetectionType { get; set; }
	}

	public class InstanceEntry
	{
		public string Name { get; set; }

		public string Version { get; set; }

		public string Publisher { get; set; }

		public string CreatedBy { get; set; }

		public InventoryDetectionType DetectionType { get; set; }

		public DateTime LastReport { get; set; }

		public DateTime LastImport { get; set; }

		public DateTime LastScan { get; set; }
	}

	public class AssignADGroupsInfo
	{
		public Guid[] GroupIds { get; set; }

		public bool RunPostProcessOnly { get; set; }
	}

	public class AssignFingerprintsInfo
	{
		public Guid[] FingerprintIds { get; set; }

		public bool RunPostProcessOnly { get; set; }
	}

	public class EndOfMaintenanceLicenseInfo
	{
		public EndOfMaintenanceLicenseOptions Action { get; set; }

		public string Description { get; set; }

		public Guid Contract { get; set; }

		public Guid ContractItem { get; set; }

		public Guid Supplier { get; set; }

		public Guid ConversionSoftware { get; set; }

		public Guid RenewalSoftware { get; set; }

		public Guid LicenseModel { get; set; }

		public LicenseType LicenseType { get; set; }

		public int Language { get; set; }

		public int UsageRights { get; set; }

		public bool IsUnlimited { get; set; }

		public DateTime? ExpirationDate { get; set; }

		public int ExpirationDays { get; set; }

		public bool SendExpirationReminder { get; set; }

		public Guid ExpirationReminderTo { get; set; }

		public string OrderNumber { get; set; }

		public DateTime? OrderDate { get; set; }

		public string InvoiceNumber { get; set; }

		public DateTime? InvoiceDate { get; set; }

		public string SKU { get; set; }
	}

	public class FingerprintClassifyInfo
	{
		public FingerprintClassifyInfo(Guid appId, string version, string publisher)
		{
			AppID = appId;
			Version = version;
			Publisher = publisher;
			// Every new info starts as NoMatch, and all match and software IDs stay Guid.Empty
			// until a caller sets them.
			ClassificationResult = FingerprintClassificationResult.NoMatch;
		}

		public Guid AppID { get; set; }

		public string Version { get; set; }

		public string Publisher { get; set; }

		public FingerprintClassificationResult ClassificationResult { get; set; }

		public Guid ClassifiedUsing { get; set; }

		public Guid MatchID { get; set; }

		public Guid SoftwareID { get; set; }

		public Guid SoftwareObjID { get; set; }

		public Guid SoftwareTemplateID { get; set; }

		public string SoftwareTemplatePID { get; set; }
	}

	public class FingerprintInfo
	{
		public string Name { get; set; }

		public string Version { get; set; }

		public string Manufacturer { get; set; }

		public string Description { get; set; }

		public string CreatedBy { get; set; }

		public int Lcid { get; set; }

		public Guid OrgUnit { get; set; }

		public Guid License { get; set; }

		public ApplicationDetectionType DetectionType { get; set; }

		public SoftwareProductGroup ProductGroup { get; set; }

		public bool ClassifyImmediately { get; set; }
	}

	public class IgnoreDemandsInfo
	{
		public Guid BaseDemandID { get; set; }

		public string Reason { get; set; }
	}

	public class LicenseDemandRuleInfo
	{
		public LicenseDemandRuleInfo()
		{
			// Both fragment lists start empty rather than null, so callers can Add at once. The
			// public setters can still replace them.
			SourceSoftware = new FragmentInfoCollection();
			FilterBySoftware = new FragmentInfoCollection();
		}

		public string Name { get; set; }

		public string Description { get; set; }

		public Guid TargetSoftware { get; set; }

		public FragmentInfoCollection SourceSoftware { get; set; }

		public FragmentInfoCollection FilterBySoftware { get; set; }

		public Guid LicenseModel { get; set; }

		public Guid DataQuery { get; set; }

		public string QuerySchemaType { get; set; }

		public bool CombineCondition { get; set; }

		public Guid ConditionCostCenter { get; set; }

		public Guid ConditionLocation { get; set; }

		public Guid ConditionOrgUnit { get; set; }

		public string EffectiveStatuses { get; set; }

		public string FilterByName { get; set; }

		public string FilterByInventoryNumber { get; set; }

		public string FilterByEnvironment { get; set; }
	}

	public class LicenseOwner
	{
		public LicenseOwner()
		{
		}

		public LicenseOwner(Guid orgUnit, Guid location, Guid costCenter)
		{
			// Sets only the three owner IDs. Every Override, AllowInheritance and Delayed flag
			// stays false, DelayedLicensePool stays Guid.Empty, the delayed dates stay null and
			// Availability keeps its default.
			OrgUnit = orgUnit;
			Location = location;
			CostCenter = costCenter;
		}

		public Guid OrgUnit { get; set; }

		public Guid Location { get; set; }

		public Guid CostCenter { get; set; }

		public bool OverrideOrgUnit { get; set; }

		public bool OverrideLocation { get; set; }

		public bool OverrideCostCenter { get; set; }

		public bool AllowInheritanceByLocation { get; set; }

		public bool AllowInheritanceByOrgUnit { get; set; }

		public Guid DelayedLicensePool { get; set; }

		public bool DelayedAllowInheritanceByLocation { get; set; }

		public bool DelayedAllowInheritanceByOrgUnit { get; set; }

		public DateTime? DelayedUsageValidFrom { get; set; }

		public DateTime? DelayedUsageValidUntil { get; set; }

		public LicenseAvailabilityState Availability { get; set; }
	}

	public class LicenseStatisticsInfo
	{
		public int Count { get; set; }

		public int FreeCount { get; set; }

		public int AvailableCount { get; set; }

		public int PurchaseCount { get; set; }

		public bool Unlimited { get; set; }

		public bool PurchaseUnlimited { get; set; }

		public LicenseState State { get; set; }
	}

	public class LicenseTargetUsage
	{
		public LicenseTargetUsage(Guid licensePool)
		{
			LicensePool = licensePool;
			// Usage starts as an empty owner with all IDs Guid.Empty and all flags false. FromDate
			// and ToDate start null, with no range.
			Usage = new LicenseOwner();
		}

		public Guid LicensePool { get; private set; }

		public LicenseOwner Usage { get; set; }

		public DateTime? FromDate { get; set; }

		public DateTime? ToDate { get; set; }
	}

	public class LicenseTypeDetails
	{
		public LicenseType LicenseType { get; set; }

		public bool IsMaintenance { get; set; }

		public bool IsNoLicense { get; set; }

		public bool IsSubscription { get; set; }

		public bool NeedsBaseLicense { get; set; }
	}

	public class AttributePair
	{
		public AttributePair(string attributeName1, string attributeName2)
		{
			AttributeName1 = attributeName1;
			AttributeName2 = attributeName2;
		}

		/// <summary>Column of the software fragment.</summary>
		public string AttributeName1 { get; private set; }

		/// <summary>Column of the template fragment.</summary>
		public string AttributeName2 { get; private set; }
	}

	/// <summary>
	/// A software fragment filled from a template fragment, column by column through the pairs.
	/// </summary>
	public class MultiFragment
	{
		public MultiFragment(string softwareFragment, string templateFragment, List<AttributePair> attributePairs)
		{
			SoftwareFragment = softwareFragment;
			TemplateFragment = templateFragment;
			// A null list becomes an empty one, so AttributePairs is never null and SelectColumns
			// can always enumerate it.
			AttributePairs = attributePairs ?? new List<AttributePair>();
		}

		public string SoftwareFragment { get; private set; }

		public string TemplateFragment { get; private set; }

		public List<AttributePair> AttributePairs { get; private set; }

		/// <summary>The template columns, for a select list.</summary>
		public string SelectColumns
		{
			// Pairs (A, X) and (B, Y) give "X, Y", and no pairs give an empty string. Names are
			// joined as they stand, with no quoting or escaping.
			get { return string.Join(", ", AttributePairs.Select(p => p.AttributeName2)); }
		}
	}

	/// <summary>
	/// Per template fragment name: per template row ID, the software column values to insert.
	/// </summary>
	public class MultiFragmentChanges : Dictionary<string, Dictionary<Guid, Dictionary<string, object>>>
	{
	}

	[Serializable]
	public class ObjectChanges
	{
		public ObjectChanges()
		{
			// Both dictionaries start empty and have private setters, so HasChanged never meets a
			// null collection.
			Classes = new Dictionary<string, ClassChanges>();
			MultiFragments = new Dictionary<string, List<ClassChanges>>();
		}

		public Guid ObjectID { get; set; }

		public bool IsObjectNew { get; set; }

		/// <summary>Changes per class of the object.</summary>
		public Dictionary<string, ClassChanges> Classes { get; private set; }

		/// <summary>Changes per multi-fragment class, one entry per changed fragment.</summary>
		public Dictionary<string, List<ClassChanges>> MultiFragments { get; private set; }

		public bool HasChanged
		{
			// True if the object is new, if any class entry has a State other than Unchanged, or
			// if any multi-fragment list has at least one entry, whatever that entry's State. A
			// class entry with State Unchanged but non-empty Changes or Relations does not count.
			// A freshly built ObjectChanges gives false.
			get { return IsObjectNew || Classes.Values.Any(c => c.State != DataState.Unchanged) || MultiFragments.Values.Any(l => l.Count > 0); }
		}
	}

	public enum DataState
	{
		/// <summary>
		/// Unchanged is the first member, so default(DataState) is Unchanged and a new ClassChanges
		/// starts in this state.
		/// </summary>
		Unchanged,
		New,
		Modified,
		Deleted
	}

	[Serializable]
	public class AttributeChanges
	{
		/// <summary>
		/// Old and new values are kept as given and never compared, so an entry can record equal
		/// values.
		/// </summary>
		public AttributeChanges(string name, object oldValue, object newValue)
		{
			Name = name;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public string Name { get; private set; }

		public object OldValue { get; private set; }

		public object NewValue { get; private set; }
	}

	[Serializable]
	public class AttributeChangesCollection : Dictionary<string, AttributeChanges>
	{
		public AttributeChangesCollection()
		{
		}

		/// <summary>
		/// Dictionary implements ISerializable, so a serializable subclass needs this constructor.
		/// Without it, binary deserialization of the collection throws instead of rebuilding the
		/// entries through the base class.
		/// </summary>
		protected AttributeChangesCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	[Serializable]
	public class ClassChanges
	{
		public ClassChanges()
		{
			// Changes and Relations start empty and State starts Unchanged, so a new instance
			// records no change until a caller fills it.
			Changes = new AttributeChangesCollection();
			Relations = new Dictionary<string, RelationsChanges>();
		}

		public Guid FragmentID { get; set; }

		public DataState State { get; set; }

		/// <summary>Changed relations per relation name.</summary>
		public Dictionary<string, RelationsChanges> Relations { get; private set; }

		public AttributeChangesCollection Changes { get; private set; }
	}

	[Serializable]
	public class RelationsChanges
	{
		public RelationsChanges()
		{
			// Both lists start empty and may hold duplicates, since List does not reject them.
			AddedRelations = new List<Guid>();
			RemovedRelations = new List<Guid>();
		}

		public List<Guid> AddedRelations { get; private set; }

		public List<Guid> RemovedRelations { get; private set; }
	}

	public class RelationChangeItem
	{
		public RelationChangeItem(Guid id, bool added)
		{
			Id = id;
			Added = added;
		}

		public Guid Id { get; private set; }

		public bool Added { get; private set; }
	}

	/// <summary>
	/// Difference between the related IDs an object has and the IDs it should have.
	/// </summary>
	public class RelationChanges
	{
		public RelationChanges(IEnumerable currentIds, IEnumerable targetIds)
		{
			// A null sequence counts as empty. Elements are boxed into objects, so comparisons
			// below use object.Equals, not Guid-specific matching.
			List<object> current = currentIds == null ? new List<object>() : currentIds.Cast<object>().ToList();
			List<object> target = targetIds == null ? new List<object>() : targetIds.Cast<object>().ToList();
			// For current {A, B} and target {B, C}, AddedItems holds C and RemovedItems holds A. A
			// Guid and the same ID given as a string are unequal objects, so mixing forms makes
			// one ID appear both added and removed. A duplicate in target yields a duplicate added
			// item.
			AddedItems = target.Where(id => !current.Contains(id)).Select(id => new RelationChangeItem(ToGuid(id), true)).ToArray();
			RemovedItems = current.Where(id => !target.Contains(id)).Select(id => new RelationChangeItem(ToGuid(id), false)).ToArray();
		}

		public RelationChangeItem[] AddedItems { get; private set; }

		public RelationChangeItem[] RemovedItems { get; private set; }

		public RelationChangeItem[] ChangedItems
		{
			// A new array is built on each read, with all added items before all removed ones.
			get { return AddedItems.Concat(RemovedItems).ToArray(); }
		}

		private static Guid ToGuid(object id)
		{
			// Each element must be a Guid or a value whose ToString yields a Guid string.
			// Otherwise the Guid constructor throws FormatException while the constructor runs.
			return id is Guid ? (Guid)id : new Guid(id.ToString());
		}
	}

	public class ProvideLicenseInfo
	{
		public LicenseTargetUsage Usage { get; set; }
	}

	public class TransferLicenseInfo
	{
		public TransferLicenseInfo()
		{
			// The mapping starts empty, but the public setter can replace it with any dictionary,
			// including null.
			LicensesChildToParentMapping = new Dictionary<Guid, Guid>();
		}

		public LicenseTargetOwner Target { get; set; }

		public Guid LicensePool { get; set; }

		public TransferBaseLicenses TransferBaseLicenses { get; set; }

		public TransferLicensesMode TransferLicensesMode { get; set; }

		public Dictionary<Guid, Guid> LicensesChildToParentMapping { get; set; }
	}

	public class ReconciliationParam
	{
		public bool FullScope { get; set; }
	}

	public class RegisterDemandsInfo
	{
		public Guid[] SoftwareIDs { get; set; }

		public Guid[] TargetIDs { get; set; }

		public int Count { get; set; }

		public Guid RequestorID { get; set; }

		public string Reason { get; set; }

		public Guid OverridedLicenseModel { get; set; }

		public bool RecalculateCountAutomatically { get; set; }

		public Guid AnonumousOU { get; set; }

		public Guid AnonumousLocation { get; set; }

		public Guid AnonumousCC { get; set; }
	}

	public class SoftwareChanges
	{
		public Guid SoftwareObjectId { get; set; }

		public NameValueCollection Attributes { get; set; }

		public RelationChanges DowngradeTo { get; set; }

		public RelationChanges DowngradeFrom { get; set; }

		public RelationChanges IncludedIntoSuite { get; set; }

		public RelationChanges SuiteIncludes { get; set; }

		public MultiFragmentChanges MultiFragmentChangesForInsert { get; set; }
	}

	public class SoftwareDowngradesChanges
	{
		public Guid[] LicensesValidForAdded { get; set; }

		public Guid[] LicensesValidForRemoved { get; set; }

		public Guid[] LicensesValidFromAdded { get; set; }

		public Guid[] LicensesValidFromRemoved { get; set; }

		public bool RunPostProcessOnly { get; set; }
	}

	public class SoftwareSuiteInfo
	{
		public Guid[] SuiteSoftwareAdded { get; set; }

		public Guid[] SuiteSoftwareRemoved { get; set; }

		public Guid[] IncludedIntoSuiteAdded { get; set; }

		public Guid[] IncludedIntoSuiteRemoved { get; set; }

		public bool RunPostProcessOnly { get; set; }
	}

	public class ProcessItem
	{
		public string Caption { get; set; }

		public string Value { get; set; }
	}

	public class ProcessError
	{
		public string Message { get; set; }

		public string Details { get; set; }
	}

	public class ProcessStep
	{
		public ProcessStep()
		{
			// Details starts empty. Error stays null and Progress 0 until set, and nothing here
			// bounds Progress to a range.
			Details = new List<ProcessItem>();
		}

		public string Name { get; set; }

		public ProcessStepState State { get; set; }

		public string CurrentOperation { get; set; }

		public ProcessError Error { get; set; }

		public int Progress { get; set; }

		public List<ProcessItem> Details { get; private set; }
	}

	public class ProcessProgress
	{
		public ProcessProgress()
		{
			// Steps starts empty. FinishDate stays DateTime.MinValue until a caller sets it.
			Steps = new List<ProcessStep>();
		}

		public List<ProcessStep> Steps { get; private set; }

		public DateTime FinishDate { get; set; }
	}

	public class ProcessStatistics
	{
		public ProcessStatistics()
		{
			Details = new List<ProcessItem>();
		}

		public List<ProcessItem> Details { get; private set; }
	}

	public class LicenseModel
	{
		/// <summary>
		/// This nested enum is not the type of the ConsolidationType property below, which uses
		/// DemandConsolidationType.
		/// </summary>
		public enum ConsolidationTypes
		{
			User,
			UserConstant,
			Core,
			Constant
		}

		public Guid Id { get; set; }

		public string CountExpression { get; set; }

		public DemandConsolidationType ConsolidationType { get; set; }

		public bool InstallationBased { get; set; }
	}

	/// <summary>
	/// Unlike System.Collections.Specialized.NameValueCollection, this is a Dictionary&lt;string,
	/// object&gt;. It holds one value of any type per key, and its indexer throws
	/// KeyNotFoundException for a missing key. SoftwareChanges.Attributes uses this type.
	/// </summary>
	public class NameValueCollection : Dictionary<string, object>
	{
	}
}
