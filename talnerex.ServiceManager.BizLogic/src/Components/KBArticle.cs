/*
 * Creates, stamps, expires and deletes knowledge base article objects through the SPS object
 * model. Create is the only instance method. It turns a KBArticleInfo into a new object: it aligns
 * the plain and HTML descriptions, shortens an overlong subject, copies org data from the creator
 * and links categories, then raises ModifyingDataObjectEvent and saves. The static methods work on
 * an existing object. InitializeKBArticle and Update stamp creation and revision fields without
 * calling Update, so the caller must save. DeleteWithAllVersions removes every object that shares
 * the article's ArticleID, and Expire writes state fields straight to the store by ID.
 */
using System;
using System.Reflection;
using Valnonex.Common;
using Valnonex.Resources;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using Valnonex.Common.Html;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class KBArticle
    {
        /// <summary>
        /// Create uses this assembly to look up the placeholder subject resource.
        /// </summary>
        private static readonly Assembly _thisAssembly = Assembly.GetExecutingAssembly();

        /// <summary>
        /// Create invokes this just before kbArticle.Update, so handlers can still change the
        /// object and their edits are saved with it.
        /// </summary>
        public EventHandler<ModifyingDataObjectEventArgs> ModifyingDataObjectEvent;

        /// <summary>
        /// Both overloads do nothing when no handler is attached.
        /// </summary>
        protected void FireModifyingDataObjectEvent(SPSObject spsObject)
        {
            if (ModifyingDataObjectEvent != null)
                ModifyingDataObjectEvent(this, new ModifyingDataObjectEventArgs(spsObject));
        }

        protected void FireModifyingDataObjectEvent(SPSFragment spsFragment)
        {
            if (ModifyingDataObjectEvent != null)
                ModifyingDataObjectEvent(this, new ModifyingDataObjectEventArgs(spsFragment));
        }

        /// <summary>
        /// Stamps CreatedOn and CreatedBy with the UTC time and the interactive user, then stamps
        /// the revision fields through UpdateRevision; nothing is saved here.
        /// </summary>
        public static void InitializeKBArticle(SPSObject kbArticle)
        {
            if (kbArticle == null)
                throw new ArgumentNullException("kbArticle");

            // The main article fragment must exist, because every stamp below is written into it.
            if (kbArticle[SVMConst.KBArticleClassBase.FragmentName] == null)
                throw new InvalidOperationException("The passed KB article is not in consistent state.");

            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.CreatedOn] = DateTime.UtcNow;
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.CreatedBy] = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            UpdateRevision(kbArticle);
        }

        /// <summary>
        /// Only refreshes LastRevisedOn and LastRevisedBy; the caller saves the object.
        /// </summary>
        public static void Update(SPSObject kbArticle)
        {
            if (kbArticle == null)
                throw new ArgumentNullException("kbArticle");

            if (kbArticle[SVMConst.KBArticleClassBase.FragmentName] == null)
                throw new InvalidOperationException("The passed KB article is not in consistent state. It misses one or more mandatory fragments.");

            UpdateRevision(kbArticle);
        }

        public static void DeleteWithAllVersions(SPSObject kbArticle)
        {
            if (kbArticle == null)
                throw new ArgumentNullException("kbArticle");

            if (kbArticle[SVMConst.KBArticleClassBase.FragmentName] == null)
                throw new InvalidOperationException("The passed KB article is not in consistent state. It misses one or more mandatory fragments.");

            DeleteWithRelatedVersions(kbArticle);
        }

        public static void Expire(Guid objectID)
        {
            // Expire never loads the object; it writes three properties directly by type and ID.
            if (objectID == Guid.Empty)
                throw new ArgumentNullException("objectID");

            // Each entry is a triple of fragment name, property name and new value. State and
            // reason go to the common fragment, and VisibleInSSP set to false in the article
            // fragment hides the article from the SSP.
            var values = new object[]
            {
                new object[]{SVMConst.KBArticleClassBase.SPSCommonFragmentName, SVMConst.KBArticleClassBase.PropertyName.State, (int) CommonConstants.State.Expired},
                new object[]{SVMConst.KBArticleClassBase.SPSCommonFragmentName, SVMConst.KBArticleClassBase.PropertyName.Reason, (int) CommonConstants.Reason.KBArticleExpired}, 
                new object[]{SVMConst.KBArticleClassBase.FragmentName, SVMConst.KBArticleClassBase.PropertyName.VisibleInSSP, false}, 
            };

            DataHelper.UpdateProperties(SVMConst.KBArticleTypeId, objectID, values);
        }

        private static void UpdateRevision(SPSObject kbArticle)
        {
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.LastRevisedOn] = DateTime.UtcNow;
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.LastRevisedBy] = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
        }

        private static void DeleteWithRelatedVersions(SPSObject kbArticle)
        {
            // Selects the object ID under the alias ObjID, which the loop reads back.
            const string idexpression = "[Expression-ObjectID] as ObjID";
            var typeId = kbArticle.TypeID;
            // Objects of any other type are left untouched, without error.
            if (typeId == SVMConst.KBArticleTypeId)
            {
                // A missing ArticleID parses to an empty string instead of null, so the Replace
                // call below cannot fail.
                string articleId = ConvertHelper.ParseString(kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.ArticleID], string.Empty);

                // Loads every row whose ArticleID equals this one. Single quotes are doubled so an
                // ID with an apostrophe still forms one quoted literal, e.g. a'b becomes 'a''b'.
                var KBArticleTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(SVMConst.KBArticleClassBase.FragmentName),
                    idexpression, string.Format("{0} = '{1}'", SVMConst.KBArticleClassBase.PropertyName.ArticleID, articleId.Replace("'", "''")));
                if (KBArticleTable != null && KBArticleTable.Rows.Count > 0)
                {
                    foreach (var carTableRow in KBArticleTable.Rows)
                    {
                        // Rows whose ObjID does not parse as a Guid fall back to Guid.Empty and
                        // are skipped.
                        var objectID = ConvertHelper.ParseGuid(((System.Data.DataRow)carTableRow)["ObjID"], Guid.Empty);

                        if (objectID != Guid.Empty)
                        {
                            // Each match is loaded and deleted one at a time, using the type of
                            // the passed object.
                            var carObject = ObjectBroker.GetObject(typeId, objectID);
                            carObject.Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new article object from info and saves it. ObjectID, Subject, Description and
        /// DescriptionHTML may be changed on info in place, and the final ObjectID is returned.
        /// </summary>
        internal Guid Create(KBArticleInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // An empty ObjectID is replaced by a fresh Guid, and that Guid is also the return
            // value.
            if (info.ObjectID == Guid.Empty)
            {
                info.ObjectID = Guid.NewGuid();
            }

            // This is the column length from the schema; a value of zero or less turns off the
            // subject shortening below.
            var maxLenSubject = SPSDataEngineSchemaReader.DataDefinition[SVMConst.KbArticleClassId].AttributeTable[SVMConst.KBArticleClassBase.PropertyName.Subject].AttributeLength;

            // Keeps the two description forms in step. If both are empty, both become null. If the
            // HTML is empty, it is built from the plain text. If only the plain text is blank, it
            // is derived from the HTML.
            if (string.IsNullOrEmpty(info.DescriptionHTML) && string.IsNullOrEmpty(info.Description))
            {
                info.DescriptionHTML = info.Description = null;
            }
            else if (ActivityCommon.IsEmptyHtml(info.DescriptionHTML))
            {
                info.DescriptionHTML = HtmlConverter.ConvertPlainTextToHtml(info.Description);
            }
            else if (string.IsNullOrWhiteSpace(info.Description))
            {
                info.Description = HtmlConverter.ConvertHtmlToPlainText(info.DescriptionHTML);
            }

            if (string.IsNullOrEmpty(info.Subject))
            {
                // An empty subject gets a localized placeholder and is never shortened.
                info.Subject = GRM.GetString(_thisAssembly, "Empty.Subject");
            }
            // Es wird versucht den Betreff so zu kürzen, so dass möglichst wenig Informationen im KB-Artikel verloren gehen.
            //  - Wenn der Text länger ist als die max. Länge des Attributes in der DB, verschiebt sich der gesamte gekürzte Text in die Langbeschreibung.
            //  - Als Überschrift in der Langbeschreibung wird der gesamte Betreff als 1-Zeile großen H1 fett formatiert
            else if (maxLenSubject > 0 && info.Subject.Length > maxLenSubject)
            {
                info.Description = string.IsNullOrEmpty(info.Description) ? info.Subject : info.Subject + "\r\n\r\n" + info.Description;
                info.DescriptionHTML = HtmlContentHelper.AddHeaderToHtmlContent(info.DescriptionHTML, info.Subject, 1, true);
                // Example: with a limit of 100 and a 150-character subject, the first 99
                // characters plus the ellipsis give exactly 100, and the full text survives in
                // both descriptions.
                info.Subject = info.Subject.Substring(0, maxLenSubject - 1) + "…";
            }
            
            var kbArticle = ObjectBroker.CreateObject(SVMConst.KBArticleTypeId, info.ObjectID);

            // Unlike InitializeKBArticle, this path stamps no revision fields.
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.CreatedOn] = DateTime.UtcNow;
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.Type] = (int) info.Type;
            kbArticle[SVMConst.KBArticleClassBase.SPSCommonFragmentName][SVMConst.KBArticleClassBase.PropertyName.State] = (int) info.State;
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.Subject] = info.Subject;

            // Without a creator, CreatedBy, OU, Location and CostCenter all stay unset.
            if (info.Creator != Guid.Empty)
            {
                kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.CreatedBy] = info.Creator;

                var creatorColumns = "T(SPSCommonClassBase).OU As OU," +
                                     "T(SPSCommonClassBase).Location As Location, " +
                                     "T(SPSCommonClassBase).CostCenter As CostCenter";
                var userTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
                    creatorColumns, string.Format("ID = '{0}'", info.Creator));

                // Org data is copied only when exactly one user row matches the creator ID;
                // otherwise the article is still created without it.
                if (userTable.Rows.Count == 1)
                {
                    var user = userTable.Rows[0];
                    kbArticle[SVMConst.KBArticleClassBase.SPSCommonFragmentName][SVMConst.KBArticleClassBase.PropertyName.OU] = user["OU"];
                    kbArticle[SVMConst.KBArticleClassBase.SPSCommonFragmentName][SVMConst.KBArticleClassBase.PropertyName.Location] = user["Location"];
                    kbArticle[SVMConst.KBArticleClassBase.SPSCommonFragmentName][SVMConst.KBArticleClassBase.PropertyName.CostCenter] = user["CostCenter"];
                }
            }

            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.Solution] = info.DescriptionHTML;
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.SolutionText] = info.Description;
            kbArticle[SVMConst.KBArticleClassBase.FragmentName][SVMConst.KBArticleClassBase.PropertyName.VisibleInSSP] = info.VisibleInSSP;
            // Each category ID becomes a reference on the Categories relation; a null or empty
            // array adds none.
            if (info.Categories != null && info.Categories.Length != 0)
            {
                var kbArticleToCategory = kbArticle.Related[SVMConst.KBArticleClassBase.FragmentName, "Categories"];

                foreach (var id in info.Categories)
                {
                    kbArticleToCategory.AddRef(id);
                }
            }


            // Are there any extra properties we should care about?
            ActivityBase.ApplyExtraProperties(kbArticle, info.ExtraProperties);

            // Raised after all fields are set and before Update, so handlers see the complete
            // object.
            FireModifyingDataObjectEvent(kbArticle);

            kbArticle.Update();
            return info.ObjectID;
        }

    }
}
