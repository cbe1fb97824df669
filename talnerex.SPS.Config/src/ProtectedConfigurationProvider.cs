/*
 * Protects XML configuration nodes with a shared DataProtector that uses the machine store, and
 * can instead go through the built-in DpapiProtectedConfigurationProvider. The overridden Encrypt
 * and Decrypt turn a node into an EncryptedData element holding the Base64 ciphertext of its outer
 * XML, and back again. The ProviderType overloads choose the mechanism: Encrypt(provider, node,
 * topNode) rewrites topNode to hold the ciphertext plus a configProtectionProvider attribute
 * naming the type, and TryDecrypt reads that attribute to pick the matching decryption. Both
 * helper objects are static and created on first use, so all instances share them.
 */
using System;
using System.Configuration;
using System.Text;
using System.Xml;
using Valnonex.Security.Cryptography;

namespace talnerex.SPS.Config
{
    public sealed class ProtectedConfigurationProvider : System.Configuration.ProtectedConfigurationProvider
    {
        #region private fields

        private static DataProtector _protector;
        private static DpapiProtectedConfigurationProvider _dpapiProtectedConfigurationProvider;

        #endregion private fields

        #region consts

        /// <summary>
        /// Member names are stored as text in the configProtectionProvider attribute and parsed
        /// back by TryDecrypt, so renaming a member makes TryDecrypt return null for nodes written
        /// under the old name.
        /// </summary>
        public enum ProviderType
        {
            ProtectedConfigurationProvider,
            DpapiProtectedConfigurationProvider

        }
        #endregion consts

        #region private properties

        private static DataProtector Protector
        {
            // Created on first access with the machine-store option and then reused for the life
            // of the process.
            get { return _protector ?? (_protector = new DataProtector(DataProtector.Store.USE_MACHINE_STORE)); }
        }
        private static DpapiProtectedConfigurationProvider DpapiProtectedConfigurationProvider
        {
            get
            {
                return _dpapiProtectedConfigurationProvider
                       ?? (_dpapiProtectedConfigurationProvider = new DpapiProtectedConfigurationProvider());
            }
        }

        #endregion private properties

        #region public methods

        /// <summary>
        /// Generates an XML encrypted representation of an XML Element and returns 
        /// the outer XML of the resulting encrypted XMLElement
        /// </summary>
        public override XmlNode Encrypt(XmlNode node)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            // The node's XML is wrapped in a throwaway root so it can be loaded as a document of
            // its own.
            document.LoadXml("<foo>" + node.OuterXml + "</foo>");
            var encryptElement = document.DocumentElement;
            var bytes = Encoding.UTF8.GetBytes(node.OuterXml);
            // The wrapper's content is replaced by a single EncryptedData element whose text is
            // the Base64 form of the protected UTF-8 bytes of the node's outer XML.
            ReplaceElement(encryptElement, Convert.ToBase64String(Protector.Encrypt(bytes, null)));

            // The loop reaches the wrapper and returns its first element child, the new
            // EncryptedData element; the wrapper itself is dropped.
            foreach (XmlNode n in document.ChildNodes)
            {
                if (n.NodeType == XmlNodeType.Element)
                {
                    foreach (XmlNode childNode in n.ChildNodes)
                    {
                        if (childNode.NodeType == XmlNodeType.Element)
                        {
                            return childNode;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decrypts the passed encrypted node and returns the XML result
        /// </summary>
        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            var document = new XmlDocument();
            document.PreserveWhitespace = true;
            // Working on a copy leaves the caller's node unchanged; the copied element becomes the
            // document root.
            document.LoadXml(encryptedNode.OuterXml);
            
            // InnerText joins all descendant text, so for a top node holding one EncryptedData
            // child it yields that child's Base64 string.
            var encryptedData = Convert.FromBase64String(encryptedNode.InnerText);
            var decryptedData = Encoding.UTF8.GetString(Protector.Decrypt(encryptedData, null));
            // Because the copied element's parent is the document, ReplaceData swaps it for the
            // parsed plaintext, and the returned DocumentElement is the original element.
            ReplaceData(document.ChildNodes[0] as XmlElement, decryptedData);
            return document.DocumentElement;
        }

        /// <summary>
        /// Try to decrypt, on decrypt failure, don't throw exception, but return null as node
        /// </summary>
        public XmlNode TryDecrypt(XmlNode node)
        {

            // A missing attribute, an empty value, or a value that matches no ProviderType yields
            // null rather than an exception.
            var protectedAttribute = node.Attributes?["configProtectionProvider"];
            var valueProtectionProvider = protectedAttribute == null ? string.Empty : protectedAttribute.Value;

            if (!string.IsNullOrEmpty(valueProtectionProvider))
            {
                // TryParse also accepts numeric text, so "1" selects
                // DpapiProtectedConfigurationProvider, while an out-of-range number such as "5"
                // reaches the private Decrypt and gets null from its switch.
                if (Enum.TryParse<ProviderType>(valueProtectionProvider, out var providerType))
                {
                    return Decrypt(providerType, node);
                }
            }

            return null;
        }

        /// <summary>
        /// Encrypt passed node using the passed provider type with topNode containing XmlAttibute
        /// configProtectionProvider for indicating what provider type was used during encrypt
        /// </summary>
        public void Encrypt(ProviderType provider, XmlNode node, XmlNode topNode)
        {
            // Encrypting before RemoveAll matters when node lies inside topNode, because clearing
            // topNode first would empty node.
            XmlNode result = Encrypt(provider, node);
      
            XmlDocument topDoc = topNode.OwnerDocument;
            // XmlElement.RemoveAll removes attributes as well as children, so any earlier
            // attributes on topNode are lost too.
            topNode.RemoveAll();           // Clear out existing content from the top node
      
            // Add configProtectionProvider attribute for the top node.
            XmlNode newAtt = topDoc.CreateNode(XmlNodeType.Attribute,"configProtectionProvider",String.Empty);
            // The enum name, for example "ProtectedConfigurationProvider", is the text that
            // TryDecrypt later parses.
            newAtt.Value = provider.ToString();
            topNode.Attributes.SetNamedItem(newAtt);
      
            // Put encrypted content into the top node.
            XmlNode newChild = topDoc.ImportNode(result,true);
            // The encrypted node belongs to another document, so it is deep-imported into topDoc
            // before being appended.
            topNode.AppendChild(newChild);
        }
    
        #endregion public methods

        #region private methods

        private XmlNode Decrypt(ProviderType providerType, XmlNode encryptedNode)
        {
            switch (providerType)
            {
                case ProviderType.ProtectedConfigurationProvider :

                    // For this type the whole top node is passed; its InnerText carries the
                    // Base64, and the result replaces the top node entirely.
                    return Decrypt(encryptedNode);

                case ProviderType.DpapiProtectedConfigurationProvider :

                    // The DPAPI provider receives only the first child, which is the encrypted
                    // element that Encrypt(provider, node, topNode) appended, without the
                    // surrounding top node.
                    return DpapiProtectedConfigurationProvider.Decrypt(encryptedNode.FirstChild);
            }

            // Reached only for values outside the enum, such as a numeric string accepted by
            // TryDecrypt.
            return null;
        }

        private XmlNode Encrypt(ProviderType providerType, XmlNode node)
        {
            switch (providerType)
            {
                case ProviderType.ProtectedConfigurationProvider:

                    return Encrypt(node);

                case ProviderType.DpapiProtectedConfigurationProvider:

                    return DpapiProtectedConfigurationProvider.Encrypt(node);

            }

            return null;
        }

        private static void ReplaceElement(XmlElement inputElement, string encryptedData)
        {
            if (inputElement == null)
            {
                throw new ArgumentNullException("inputElement");
            }
            if (encryptedData == null)
            {
                throw new ArgumentNullException("encryptedData");
            }
            if (inputElement.OwnerDocument == null)
            {
                return;
            }

            var newNode = inputElement.OwnerDocument.CreateElement("EncryptedData");
            newNode.InnerText = encryptedData;
            // The old children are removed first, so the element ends up holding only the
            // EncryptedData child.
            RemoveAllChildren(inputElement);
            inputElement.AppendChild(newNode);
        }

        private static void RemoveAllChildren(XmlElement inputElement)
        {
            XmlNode nextSibling;
            for (var child = inputElement.FirstChild; child != null; child = nextSibling)
            {
                // The next sibling is read before removal, because a removed node no longer links
                // to its former siblings.
                nextSibling = child.NextSibling;
                inputElement.RemoveChild(child);
            }
        }

        private static void ReplaceData(XmlElement inputElement, string decryptedData)
        {
            if (inputElement == null)
            {
                throw new ArgumentNullException("inputElement");
            }
            if (decryptedData == null)
            {
                throw new ArgumentNullException("decryptedData");
            }
            var parentNode = inputElement.ParentNode;

            // At document level the decrypted text must be one well-formed element; it is parsed
            // separately and imported, and the encrypted element is removed before the append
            // because a document can hold only one root element.
            if (parentNode.NodeType == XmlNodeType.Document)
            {
                var decryptedDoc = new XmlDocument { PreserveWhitespace = true };
                decryptedDoc.LoadXml(decryptedData);
                var newChild = inputElement.OwnerDocument.ImportNode(decryptedDoc.DocumentElement, true);
                parentNode.RemoveChild(inputElement);
                parentNode.AppendChild(newChild);
            }
            else
            {
                XmlNode newNode;
                // For a nested element the decrypted text may contain several nodes, so it is
                // parsed as the InnerXml of a temporary element with the parent's prefix, name and
                // namespace, which is attached under the parent first.
                var dummyElement = newNode = parentNode.OwnerDocument.CreateElement(parentNode.Prefix, parentNode.LocalName, parentNode.NamespaceURI);
                try
                {
                    parentNode.AppendChild(dummyElement);
                    dummyElement.InnerXml = decryptedData;
                    var nextChild = dummyElement.FirstChild;
                    // This is read after the temporary element is appended, so when inputElement
                    // was the last child it points at the temporary element, and the moved nodes
                    // still land right after inputElement, in their original order.
                    var insertBeforeNode = inputElement.NextSibling;
                    XmlNode nextSibling;
                    for (; nextChild != null; nextChild = nextSibling)
                    {
                        nextSibling = nextChild.NextSibling;
                        parentNode.InsertBefore(nextChild, insertBeforeNode);
                    }
                }
                finally
                {
                    // The temporary element is removed even if parsing the decrypted text throws.
                    parentNode.RemoveChild(dummyElement);
                }
                // The encrypted element is removed only after the plaintext nodes are in place.
                parentNode.RemoveChild(inputElement);
            }
        }

        #endregion private methods

    }
}
