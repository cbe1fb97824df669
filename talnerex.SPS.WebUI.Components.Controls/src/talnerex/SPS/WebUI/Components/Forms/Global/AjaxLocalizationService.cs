/*
 * Exposes Ajax methods that let a browser page edit the per-language values of language-dependent
 * attributes and commit them later. Edits are staged in the ASP.NET session. On first request,
 * LocalizationContainer loads an attribute's current values from the base table and its culture
 * table, and caches them in a class → fragment → attribute → language tree held by
 * SessionStoreProvider. PutLocalizationValues then overwrites entries in that tree from encoded
 * "iso=value" pairs. Save writes each staged language except the current UI language into the
 * culture table, and also writes "en" into the base row, after which the staged tree is cleared;
 * Cancel discards it. Push and Pull are a separate one-shot session slot for passing a string
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using log4net;
using Valnonex.Common.Extensions;
using Valnonex.Common.Html;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using Ajax;
using System.Web.SessionState;

namespace talnerex.SPS.WebUI.Components.Forms.Global
{
    /// <summary>
    /// Each Ajax method builds a new LocalizationContainer per call, so any state kept between
    /// calls lives only in the session, keyed by the sessionId argument.
    /// </summary>
    public class AjaxLocalizationService
    {

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void Push(string sessionId, string value)
        {
            // The key includes sessionId, so several slots can coexist in one ASP.NET session, and
            // a later Push with the same id overwrites the earlier value.
            HttpContext.Current.Session[String.Format("temporary_store_for_values_{0}", sessionId)] = value;
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string Pull(string sessionId)
        {
            // Convert.ToString turns a missing entry (null) into an empty string, so Pull never
            // returns null.
            var result = Convert.ToString(HttpContext.Current.Session[String.Format("temporary_store_for_values_{0}", sessionId)]);
            // Removing the entry makes the slot one-shot: a second Pull with the same id returns
            // an empty string.
            HttpContext.Current.Session.Remove(String.Format("temporary_store_for_values_{0}", sessionId));
            return result;
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static FragmentAttribute GetAttributeCultureInfo(string sessionId, string attributeName, string classId, string fragmentId)
        {
            var container = new LocalizationContainer(sessionId);
            // new Guid throws FormatException for malformed id strings before anything is loaded.
            return container.GetAttributeInfo(new Guid(classId), new Guid(fragmentId), attributeName);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void PutLocalizationInfo(string sessionId, string attributeName, string additionalAttribute, string classId, string fragmentId, string valueStr)
        {
            var container = new LocalizationContainer(sessionId);
            // The main attribute stores the decoded values exactly as sent.
            container.PutLocalizationValues(attributeName, classId, fragmentId, valueStr, null);
            // The companion attribute receives the same values converted: HTML to plain text when
            // HTML mode is on, plain text to HTML otherwise, so the two attributes stay in step in
            // opposite formats.
            if (!String.IsNullOrEmpty(additionalAttribute))
            {
                if (GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.EnableHtmlMode)
                {
                    container.PutLocalizationValues(additionalAttribute, classId, fragmentId, valueStr, HtmlConverter.ConvertHtmlToPlainText);
                }
                else
                {
                    container.PutLocalizationValues(additionalAttribute, classId, fragmentId, valueStr, HtmlConverter.ConvertPlainTextToHtml);
                }
            }
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void Save(string sessionId)
        {            
            // With no object passed, SaveLocalization takes the branch that loads and updates each
            // fragment directly, inside SPSTransaction.Current.
            Save(sessionId, null, SPSTransaction.Current);
        }

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void Cancel(string sessionId)
        {
            var localContainer = new LocalizationContainer(sessionId);
            // Discards staged edits for this session id without writing anything.
            localContainer.Cancel();
        }

        /// <summary>
        /// Given a non-null spsObject, values are written through that object; skipSaving then
        /// suppresses the per-language writes, though a freshly loaded copy is still updated.
        /// </summary>
        internal static void Save(string sessionId, SPSObject spsObject, SPSTransaction transaction, bool skipSaving = false)
        {            
            var localContainer = new LocalizationContainer(sessionId);
            localContainer.SaveLocalization(spsObject, transaction, skipSaving);
        }
#region Nested Types

        /// <summary>
        /// Holds the staged attributes of one fragment (the row whose ID is the fragment id), keyed
        /// by attribute name.
        /// </summary>
        internal class LocalizationClassFragment
        {
            public Guid ID { get; set; }

            public List<FragmentAttribute> GetAllAttributes()
            {
                // Returns a new list, so callers iterate a snapshot rather than the dictionary
                // itself.
                return new List<FragmentAttribute>(_attributes.Values);
            }

            public FragmentAttribute GetAttribute(string attributeId)
            {
                // Returns null for an unknown name instead of throwing.
                return _attributes.ContainsKey(attributeId) ? _attributes[attributeId] : null;
            }

            public void PutAttribute(FragmentAttribute attribute)
            {
                // An attribute with the same ID replaces the existing entry.
                _attributes[attribute.ID] = attribute;
            }

            private readonly Dictionary<string, FragmentAttribute> _attributes = new Dictionary<string, FragmentAttribute>();
        }

        /// <summary>
        /// Summarises one existing culture-table row (its ID, owning fragment and LCID), as read by
        /// GetCurrentFragmentLocalizations.
        /// </summary>
        public class BaseLocalizationInfo
        {
            public Guid Id { get; set; }
            public Guid Owner { get; set; }
            public int Lcid { get; set; }
        }

        [Serializable]
        public class AttributeCultureInfo
        {
            public string CultureIso { get; set; }
            public string AttributeName { get; set; }
            public string IconPath { get; set; }
            public string AttributeValue { get; set; }
            public bool CurrentCulture { get; set; }
        }

        [Serializable]
        public class FragmentAttribute
        {
            public FragmentAttribute()
            {
                // Keys are two-letter ISO codes; LoadClassLocalizedAttributeInfo fills the
                // dictionary and PutLocalizationValues only overwrites existing entries.
                LocalizationValues = new Dictionary<string, AttributeCultureInfo>();
            }
            public Dictionary<string, AttributeCultureInfo> LocalizationValues { get; private set; }
            /// <summary>
            /// Builds a new array from the dictionary values on every read.
            /// </summary>
            public AttributeCultureInfo[] AttributeCultuesInfo => LocalizationValues.Values.ToArray();
            public string ID { get; set; }
            public bool Localizable { get; set; }
            public string DisplayName { get; set; }
        }

        internal class LocalizationClass
        {
            /// <summary>
            /// Looks up a fragment by id and returns null when it is not staged.
            /// </summary>
            public LocalizationClassFragment GetFragment(Guid fragmentId)
            {                
                if (_fragments.ContainsKey(fragmentId))
                {
                    return _fragments[fragmentId];
                }
                return null;
            }

            public IEnumerable<LocalizationClassFragment> GetAllFragments()
            {
                // Lazy view over the live dictionary; SaveLocalization materialises it with
                // ToArray before iterating.
                return _fragments.Select(localizationClassFragment => localizationClassFragment.Value);
            }

            public void PutFragment(LocalizationClassFragment fragment)
            {
                // A fragment with the same ID replaces the existing one.
                _fragments[fragment.ID] = fragment;
            }

            private readonly Dictionary<Guid, LocalizationClassFragment> _fragments = new Dictionary<Guid, LocalizationClassFragment>();
        }

        /// <summary>
        /// Abstraction over the staged class tree; LocalizationContainer's second constructor
        /// accepts any implementation instead of the session-backed one.
        /// </summary>
        internal interface ISessionStoreProvider
        {
            void UpdateInSession();
            void Clear();
            bool ContainsKey(Guid classId);
            LocalizationClass this[Guid classId] { get; set; }
            IEnumerable<KeyValuePair<Guid, LocalizationClass>> Entries { get; }
        }

        internal class SessionStoreProvider : ISessionStoreProvider
        {
            private readonly Dictionary<Guid, LocalizationClass> _store;
            private const string SessionKeyTemplate = "als_{0}";
            private readonly string _sessionId;

            public SessionStoreProvider(string sessionId)
            {
                _sessionId = sessionId;
                // Reuses the dictionary stored under "als_{sessionId}"; if there is none, or the
                // entry is of another type, it starts with an empty dictionary.
                _store = HttpContext.Current.Session[string.Format(
                    SessionKeyTemplate,_sessionId)] as Dictionary<Guid, LocalizationClass>
                    ?? new Dictionary<Guid, LocalizationClass>();
            }

            public void UpdateInSession()
            {
                // Stores the dictionary under the same key; a newly created dictionary only
                // reaches the session through this call.
                HttpContext.Current.Session[string.Format(SessionKeyTemplate,_sessionId)] = _store;
            }

            public IEnumerable<KeyValuePair<Guid, LocalizationClass>> Entries => _store;

            public void Clear()
            {
                // Empties the in-memory dictionary only; it does not call UpdateInSession itself.
                _store.Clear();
            }

            public bool ContainsKey(Guid classId) => _store.ContainsKey(classId);

            public LocalizationClass this[Guid classId] {
                // The getter throws KeyNotFoundException for an unknown class, so callers test
                // ContainsKey first.
                get { return _store[classId]; }
                set { _store[classId] = value; }
            }

        }

        internal class LocalizationContainer
        {
            /// <summary>
            /// Every operation of the container reads and writes the staged tree through this
            /// provider.
            /// </summary>
            private ISessionStoreProvider _sessionStoreProvider;

            public LocalizationContainer(string sessionId)
            {
                _sessionStoreProvider = new SessionStoreProvider(sessionId);
            }

            public LocalizationContainer(ISessionStoreProvider sessionStoreProvider)
            {
                _sessionStoreProvider = sessionStoreProvider;
            }

            public FragmentAttribute GetAttributeInfo(Guid classId, Guid fragmentId, string attributeName)
            {
                // Reloads when the class or fragment is not staged, or the attribute is missing.
                // Because of short-circuiting, the right-hand lookup only runs when both class and
                // fragment exist, so its indexer cannot miss.
                if (!(_sessionStoreProvider.ContainsKey(classId)
                    && _sessionStoreProvider[classId].GetFragment(fragmentId) != null)
                        || _sessionStoreProvider[classId].GetFragment(fragmentId).GetAttribute(attributeName) == null)
                {
                    // After loading, the tree is written back so the next Ajax call sees it.
                    LoadClassLocalizedAttributeInfo(classId, fragmentId);
                    _sessionStoreProvider.UpdateInSession();
                }
                // Relies on the load having created the class and fragment entries; returns null
                // when the fragment exists but has no language-dependent attribute with that name.
                return _sessionStoreProvider[classId].GetFragment(fragmentId).GetAttribute(attributeName);
            }

            public void PutLocalizationValues(string attributeName, string classId, string fragmentId, string valueStr, Func<string, string> valueConverter)
            {
                // Ensures the attribute and its per-language entries are staged before they are
                // overwritten.
                var attribute = GetAttributeInfo(new Guid(classId), new Guid(fragmentId), attributeName);
                // Tokens are separated by spaces, so spaces inside a value must arrive URL-encoded
                // (%20 or +) and are decoded next. An empty valueStr gives no tokens and changes
                // nothing.
                var valuesArr = valueStr.Split(new[]{" "}, StringSplitOptions.RemoveEmptyEntries);
                var decodedValuesArr = new string[valuesArr.Length];
                for (int i = 0; i < valuesArr.Length; i++)
                {
                    decodedValuesArr[i] = HttpUtility.UrlDecode(valuesArr[i]);
                }

                foreach (var item in decodedValuesArr)
                {
                    // A token without '=' throws and stops processing; tokens before it have
                    // already been applied to the attribute.
                    if (String.IsNullOrEmpty(item) || item.IndexOf('=') == -1)
                    {
                        throw new ApplicationException("Nothing to localize.");
                    }

                    // Text before the first '=' is the ISO code, and the remainder is the value,
                    // which may itself contain '='. For example, "de=a%3Db" decodes to "de=a=b",
                    // giving iso "de" and value "a=b".
                    var iso = item.Substring(0, item.IndexOf('='));                    
                    var translatedValue = item.Substring(item.IndexOf('=') + 1, item.Length - item.IndexOf('=') - 1);
                    // The indexer throws KeyNotFoundException for an ISO code that was not loaded
                    // for this attribute.
                    attribute.LocalizationValues[iso].AttributeValue = valueConverter == null ? translatedValue : valueConverter(translatedValue);
                }
                // Persists the updated tree for later Save or Get calls.
                _sessionStoreProvider.UpdateInSession();
            }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "Object is returned from function")]
            private static FragmentRequestList LoadFragmentRequestList(Guid fragmentId, ObjectClass baseClass, IEnumerable<ObjectAttribute> localizedAttributes)
            {
                // Builds a comma list starting with ID; for attributes Title and Description the
                // result is "ID,Title,Description".
                var columns =
                    localizedAttributes.Aggregate(
                        "ID",
                        (current, attribute) => current + "," + attribute.Name);
                var fragmentRequestList = new FragmentRequestList();

                // The current cultures are captured so that the finally block can restore them
                // even when Load throws.
                var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                var currentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                    // Selects the language-class rows owned by this fragment (one per stored
                    // language), adding LCID so they can be filtered per language later.
                    var ciFragment = new FragmentRequestBase(baseClass.LanguageClassID, ColumnSelectOption.AllAttributesDefined, columns + ", LCID")
                    {
                        SelectTableName = "CI",
                        Where = String.Format("Owner='{0}'", fragmentId)
                    };
                    fragmentRequestList.Add(ciFragment);

                    // Selects the fragment's own row in the base class; the invariant-culture
                    // value is read from it.
                    var baseFragment = new FragmentRequestReport(baseClass.ID, columns)
                    {
                        Where = String.Format("ID='{0}'", fragmentId),
                        SelectTableName = "BASE"
                    };
                    fragmentRequestList.Add(baseFragment);
                    fragmentRequestList.Load();
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = currentUICulture;
                }

                return fragmentRequestList;
            }

            private static IEnumerable<ObjectAttribute> GetLocalizedAttributes(ObjectClass baseClass)
            {
                // LanguageDependent is compared as an int, and any nonzero value counts as
                // localized.
                return baseClass.AttributeTable.
                    Where(localizedAttribute => (int) localizedAttribute.LanguageDependent != 0);
            }

            private LocalizationClassFragment GetOrCreateFragment(Guid classId, Guid fragmentId)
            {
                LocalizationClass localizationClass;
                // Creates the class entry on demand so that the lookup below cannot fail.
                if (!_sessionStoreProvider.ContainsKey(classId))
                {
                    localizationClass = new LocalizationClass();
                    _sessionStoreProvider[classId] = localizationClass;
                }
                localizationClass = _sessionStoreProvider[classId];
                // Creates an empty fragment on demand; an existing fragment and its staged
                // attributes are kept.
                if (localizationClass.GetFragment(fragmentId) == null)
                {
                    var fragment = new LocalizationClassFragment() { ID = fragmentId };
                    localizationClass.PutFragment(fragment);
                }
                return localizationClass.GetFragment(fragmentId);
            }

            public void SaveLocalization(SPSObject spsObject, SPSTransaction transaction, bool skipSaving = false)
            {            
                var currentThreadCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                var currentThreadUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                // Values for the current UI language are not written by this method; the language
                // loop skips them.
                var currentCultureTwoLetterISOLanguageName = currentThreadUiCulture.TwoLetterISOLanguageName;

                try
                {
                    // DistinctBy keeps one entry per two-letter code, so two supported cultures
                    // that share "en" produce a single write.
                    var languages = GlobalConfigurationProvider.Instance
                        .GlobalConfiguration.CultureConfiguration.SupportedLanguages.DistinctBy(x => x.Language.TwoLetterISOLanguageName)
                        .ToList();

                    foreach (var localizationAttributeClass in _sessionStoreProvider.Entries)
                    {
                        // The culture table is found by the naming rule "<base class name>-CI";
                        // classes without such a table are skipped silently.
                        var baseClassName = SPSDataEngineSchemaReader.ClassGetNameFromID(localizationAttributeClass.Key);
                        var ciTableName = baseClassName + "-CI";
                        if (!SPSDataEngineSchemaReader.ClassExists(ciTableName))
                        {
                            continue;
                        }

                        var ciTableId = SPSDataEngineSchemaReader.ClassGetIDFromName(ciTableName);

                        var localizationFragments = localizationAttributeClass.Value.GetAllFragments().ToArray();

                        // One query fetches the existing culture rows for all fragments of the
                        // class, rather than one query per fragment.
                        var currentLocalizations = GetCurrentFragmentLocalizations(localizationFragments.Select(x => x.ID), ciTableId, transaction);

                        foreach (var fragment in localizationFragments)
                        {
                            var fragmentAttributes = fragment.GetAllAttributes();
                            // Only staged attributes are read and written, as a comma list of
                            // their names.
                            var columns = string.Join(",", fragmentAttributes.ConvertAll(attribute => attribute.ID));

                            SPSObject currentSpsObject = null;
                            if (spsObject != null)
                            {
                                // A fresh copy of the object is loaded with all cultures, and
                                // culture rows are written into it; the caller's spsObject
                                // receives only the "en" base values.
                                var req = new ObjectRequest(spsObject.TypeID, spsObject.ID, FragmentSelectOption.AllFragmentsDefined) { GetAllCultures = true };
                                req.FragmentRequestList.Add(new FragmentRequestBase(localizationAttributeClass.Key, ColumnSelectOption.AllAttributesDefinedWithCultures, columns));
                                req.Load(transaction);
                                currentSpsObject = req.SpsObject;
                            }

                            foreach (var lang in languages)
                            {
                                // For example, with UI language "de" and supported languages en,
                                // de and fr, only en and fr are processed.
                                if (currentCultureTwoLetterISOLanguageName == lang.Language.TwoLetterISOLanguageName)
                                    continue;

                                if (spsObject == null)
                                {
                                    // "en" also goes into the base row, in addition to its
                                    // culture-table row written below.
                                    if (lang.Language.TwoLetterISOLanguageName == "en")
                                    {
                                        // HACK: at least default language must be updated! something goes wrong here!
                                        System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en");

                                        // Loads the base fragment under the "en" culture; without
                                        // a transaction the parameterless Load is used.
                                        var query = new FragmentRequest(localizationAttributeClass.Key, fragment.ID, ColumnSelectOption.AllAttributesDefined, columns);
                                        if (transaction == null)
                                            query.Load();
                                        else
                                            query.Load(transaction);

                                        // Fallback is on: an empty "en" value is filled from the
                                        // current language, so the column becomes DBNull only when
                                        // both are empty.
                                        SetLocalizationValues(query.SpsFragment.FragmentTable.Rows[0], lang.Language.TwoLetterISOLanguageName, fragmentAttributes, currentCultureTwoLetterISOLanguageName, true);
                                        
                                        if (transaction == null)
                                            query.SpsFragment.Update();
                                        else
                                            query.SpsFragment.Update(transaction);

                                        // Restores the captured cultures before the culture-table
                                        // write for the same language.
                                        System.Threading.Thread.CurrentThread.CurrentCulture = currentThreadCulture;
                                        System.Threading.Thread.CurrentThread.CurrentUICulture = currentThreadUiCulture;
                                    }


                                    // Writes and persists the culture-table row for this language
                                    // immediately, including for "en".
                                    SetFragmentLocalization(fragment.ID, ciTableId, lang, currentCultureTwoLetterISOLanguageName, columns, fragmentAttributes, currentLocalizations, transaction);
                                }

                                else if (!skipSaving)
                                {
                                    if (lang.Language.TwoLetterISOLanguageName == "en")
                                    {
                                        // HACK: at least default language must be updated! something goes wrong here!
                                        System.Threading.Thread.CurrentThread.CurrentCulture =
                                            System.Threading.Thread.CurrentThread.CurrentUICulture =
                                                System.Globalization.CultureInfo.GetCultureInfo("en");

                                        // The fragment's row in the caller's object for the base
                                        // class.
                                        var row = spsObject[baseClassName, fragment.ID];

                                        // HACK: save old values
                                        Dictionary<string, object> storeOldValues = new Dictionary<string, object>();
                                        // Captures the row's current values so they can be put
                                        // back once the "en" values have been saved.
                                        foreach (var fragmentAttribute in fragmentAttributes)
                                        {
                                            storeOldValues.Add(fragmentAttribute.ID, row[fragmentAttribute.ID]);
                                        }

                                        
                                        // Fallback is on, as in the branch without an object.
                                        SetLocalizationValues(row, lang.Language.TwoLetterISOLanguageName, fragmentAttributes, currentCultureTwoLetterISOLanguageName, true);

                                        // Saves the whole caller object with the "en" values in
                                        // the row.
                                        if (transaction == null)
                                            spsObject.Update();
                                        else
                                            spsObject.Update(transaction);


                                        // HACK: restore old values

                                        foreach (var item in storeOldValues)
                                        {
                                            // Restores the pre-update values, so the caller's
                                            // in-memory row keeps them instead of the "en" values.
                                            row[item.Key] = item.Value;
                                        }

                               
                                        System.Threading.Thread.CurrentThread.CurrentCulture = currentThreadCulture;
                                        System.Threading.Thread.CurrentThread.CurrentUICulture = currentThreadUiCulture;
                                    }

                                    // Only modifies the dataset of currentSpsObject; the Update
                                    // after the language loop persists it.
                                    SetFragmentLocalization(currentSpsObject, fragment.ID, ciTableName, lang, currentCultureTwoLetterISOLanguageName, columns, fragmentAttributes, currentLocalizations);
                                }
                            }

                            if (currentSpsObject == null) continue;
                            // One update per fragment, covering all the language rows added or
                            // changed in its dataset.
                            currentSpsObject.Update(transaction);
                        }
                    }
                }
                finally
                {
                    // The staged tree is emptied whether saving succeeds or throws, so failed
                    // edits are not retried.
                    _sessionStoreProvider.Clear();
                }
            }

            /// <summary>
            /// Writes one language's values into the object's culture table without persisting
            /// them; the caller updates the object afterwards.
            /// </summary>
            public void SetFragmentLocalization(SPSObject spsObject, Guid fragmentId, string ciTableName, Valnonex.Contracts.Platform.Globalization.LanguageInfo lang, string currentLanguage, string columns, IEnumerable<FragmentAttribute> fragmentAttributes, ILookup<Guid, BaseLocalizationInfo> currentLocalizations)
            {
                // Returns without changes if the loaded dataset has no table with the culture
                // table's name.
                if (!spsObject.ObjectDataSet.Tables.Contains(ciTableName)) return;

                var category = spsObject.ObjectDataSet.Tables[ciTableName];
                // An ILookup returns an empty sequence for an unknown owner, so a fragment with no
                // existing rows yields null here and a new row is created.
                var localizationInfo = currentLocalizations[fragmentId]
                    .FirstOrDefault(x => x.Lcid == lang.Language.LCID);

                DataRow fragment = null;
                if (localizationInfo != null)
                {
                    // Rows.Find searches by primary key; if the row is not in this dataset, a new
                    // row is created instead.
                    fragment = category.Rows.Find(localizationInfo.Id);
                }
                if (fragment == null)
                {
                    fragment = category.NewRow();
                    // The new row gets a sequential id and is linked to the fragment and language
                    // through Owner and LCID.
                    fragment["ID"] = SequentialGuid.NewSqlGuid();
                    fragment["Owner"] = fragmentId;
                    fragment["LCID"] = lang.Language.LCID;
                    category.Rows.Add(fragment);
                }

                // Fallback is off, so an empty value for this language becomes DBNull in the
                // culture row.
                SetLocalizationValues(fragment, lang.Language.TwoLetterISOLanguageName, fragmentAttributes, currentLanguage, false);
            }


            public void SetFragmentLocalization(Guid fragmentId, Guid ciTableId, Valnonex.Contracts.Platform.Globalization.LanguageInfo lang, string currentLanguage, string columns, IEnumerable<FragmentAttribute> fragmentAttributes, ILookup<Guid, BaseLocalizationInfo> currentLocalizations, SPSTransaction transaction)
            {
                // Same lookup as the object version, but this overload persists the row itself.
                var localizationInfo = currentLocalizations[fragmentId]
                    .FirstOrDefault(x => x.Lcid == lang.Language.LCID);

                SPSFragment fragment;
                if (localizationInfo == null)
                {
                    // No row exists for this fragment and LCID, so one is created with a new Guid.
                    fragment = FragmentRequest.CreateFragment(ciTableId, Guid.NewGuid(), transaction);
                    fragment["Owner"] = fragmentId;
                    fragment["LCID"] = lang.Language.LCID;
                }
                else
                {
                    // Loads the existing row with only the staged columns.
                    var query = new FragmentRequest(ciTableId, localizationInfo.Id, ColumnSelectOption.AllAttributesDefined, columns);
                    if (transaction == null)
                        query.Load();
                    else
                        query.Load(transaction);

                    fragment = query.SpsFragment;
                }

                // Fallback is off, as in the object version.
                SetLocalizationValues(fragment.FragmentTable.Rows[0], lang.Language.TwoLetterISOLanguageName, fragmentAttributes, currentLanguage, false);

                // A null transaction selects the overloads without a transaction.
                if (transaction == null)
                    fragment.Update();
                else
                    fragment.Update(transaction);
            }
            
            /// <summary>
            /// Copies each attribute's value for one language into the matching column of the row.
            /// </summary>
            private static void SetLocalizationValues(DataRow row, string language, IEnumerable<FragmentAttribute> fragmentAttributes, string currentLanguage, bool fallbackToCurrentLanguage)
            {
                foreach (var attribute in fragmentAttributes)
                {
                    // Throws KeyNotFoundException when the language was not staged for an
                    // attribute.
                    var value = attribute.LocalizationValues[language].AttributeValue;
                    if(fallbackToCurrentLanguage && String.IsNullOrEmpty(value))
                        value = attribute.LocalizationValues[currentLanguage].AttributeValue;
                    
                    // Empty strings are stored as DBNull rather than as "".
                    row[attribute.ID] = row[attribute.ID] = String.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
                }
            }

            private ILookup<Guid, BaseLocalizationInfo> GetCurrentFragmentLocalizations(IEnumerable<Guid> fragmentIds, Guid ciTableId, SPSTransaction transaction)
            {
                const string columns = "ID, Owner, LCID";
                // A single IN condition on Owner covers every fragment of the class.
                var inCondition = AsqlHelper.BuildInCondition("Owner", fragmentIds);
                var localizations = FragmentRequestBase.SimpleLoad(ciTableId, columns, inCondition, transaction);
                // Groups rows by Owner, since each fragment can have several culture rows (one per
                // LCID).
                var currentLocalizations = localizations.Rows.Cast<DataRow>()
                    .Select(x => new BaseLocalizationInfo
                    {
                        Id = x.GetField("ID", Guid.Empty),
                        Owner = x.GetField("Owner", Guid.Empty),
                        Lcid = x.GetField("LCID", 0)
                    }).ToLookup(x => x.Owner);
                
                return currentLocalizations;
            }

            /// <summary>
            /// Builds the staged entries for every language-dependent attribute of one fragment,
            /// for all supported languages.
            /// </summary>
            private void LoadClassLocalizedAttributeInfo(Guid classId, Guid fragmentId)
            {
                var baseClass = SPSDataEngineSchemaReader.ObjectClasses[classId];
                // Without a language class, nothing is staged.
                if (baseClass.LanguageClassID == Guid.Empty) return;

                var localizedAttributes = GetLocalizedAttributes(baseClass).ToArray();
                var fragmentRequestList = LoadFragmentRequestList(fragmentId, baseClass, localizedAttributes);
                // If the fragment has no base row, nothing is staged either.
                if (fragmentRequestList.ListDataSet.Tables["BASE"].Rows.Count == 0) return;
                var baseRow = fragmentRequestList.ListDataSet.Tables["BASE"].Rows[0];
                // A single DataView is reused, with RowFilter changed for each language.
                var ciRow = new DataView(fragmentRequestList.ListDataSet.Tables["CI"]);
                var fragment = GetOrCreateFragment(classId, fragmentId);

                foreach (var localizedAttribute in localizedAttributes)
                {
                    // A new FragmentAttribute replaces any staged attribute with the same name,
                    // including its edited values.
                    var fragmentAttribute = new FragmentAttribute
                    {
                        ID = localizedAttribute.Name,
                        DisplayName = localizedAttribute.DisplayName,
                        Localizable = true
                    };
                    
					// These languages are not de-duplicated, so a later culture with the same
					// two-letter code overwrites an earlier entry in LocalizationValues.
					foreach (var lang in GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.SupportedLanguages)
                    {
                        var item = new AttributeCultureInfo()
                        {
                            CultureIso = lang.Language.TwoLetterISOLanguageName,
                            IconPath = lang.FlagImagePath,
                            CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == lang.Language.TwoLetterISOLanguageName,
                            AttributeName = localizedAttribute.CurrentCultureDisplayName
                        };
                        // The language matching the engine's invariant culture is read from the
                        // base row, and a null value becomes an empty string.
                        if (lang.Language.TwoLetterISOLanguageName ==
                            SPSDataEngine.Instance().InvariantCulture.TwoLetterISOLanguageName)
                        {
                            item.AttributeValue = baseRow.IsNull(localizedAttribute.Name)
                                ? String.Empty
                                : baseRow[localizedAttribute.Name] as string;
                        }
                        else
                        {
                            // Other languages are read from the culture rows with their own LCID,
                            // falling back to the parent culture's LCID when none match.
                            ciRow.RowFilter = "LCID=" + lang.Language.LCID;

                            if (ciRow.Count == 0)
                            {
                                ciRow.RowFilter = "LCID=" + lang.Language.Parent.LCID;                                
                            }

                            // A value is taken only when exactly one row matches; zero or several
                            // matches give an empty string.
                            item.AttributeValue = ciRow.Count == 1
                                                      ? ciRow[0][localizedAttribute.Name].ToString()
                                                      : String.Empty;
                        }

                        fragmentAttribute.LocalizationValues[lang.Language.TwoLetterISOLanguageName] = item;
                        // The same attribute object is stored again on each language iteration,
                        // which leaves a single entry per name.
                        fragment.PutAttribute(fragmentAttribute);
                    }
                }
            }

            public void Cancel()
            {
                // Only empties the provider's dictionary; UpdateInSession is not called here.
                _sessionStoreProvider.Clear();
            }
        }
#endregion
    }
}
