/*
 * Parses the incoming message body as XML, changes the case of every text node and attribute value
 * under the root, and replaces the body with the result encoded as UTF-8. Load reads the mode from
 * the property bag into _case, defaulting to "Lower", and Save writes it back under the same name.
 * Execute checks the mode for each node: lower case when it equals "LOWER" in any letter case,
 * upper case otherwise.
 */
namespace Syrovan.Biztalk.PipComponents.CaseInvertor
{
    using System;
    using System.IO;
    using Microsoft.BizTalk.Message.Interop;
    using Microsoft.BizTalk.Component.Interop;
    using System.Xml;
    using System.Text;
    using System.ComponentModel;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [ComponentCategory(CategoryTypes.CATID_PipelineComponent)]
    [ComponentCategory(CategoryTypes.CATID_Any)]
    [Guid("C9542D21-4977-4a9e-BEBD-8403766965E5")]

    public class CaseInvertor:IBaseComponent,IComponentUI,Microsoft.BizTalk.Component.Interop.IComponent,IPersistPropertyBag
    {
        /// <summary>
        /// Holds the case mode; stays null until Load runs or the Case setter is used.
        /// </summary>
        private string _case;
        #region IBaseComponent members

        string IBaseComponent.Description
        {
            get { return "Pipeline component for inverting case."; }
        }

        string IBaseComponent.Name
        {
            get { return "Case Invertor"; }

        }

        string IBaseComponent.Version
        {
            get { return "1.0.0.1"; }
        }

        #endregion


        #region IComponentUI members

        IntPtr IComponentUI.Icon
        {
            // A zero handle, so no icon is supplied.
            get { return new System.IntPtr(); }
        }

        IEnumerator IComponentUI.Validate(object projectSystem)
        {
            // A null enumerator reports no validation errors.
            return null;
        }
        #endregion


        public string Case
        {
            get { return _case; }
            set { _case = value; }
        }

        #region IPersistPropertyBag members
        
        void IPersistPropertyBag.GetClassID(out Guid classID)
        {
            classID=new Guid("020DEC61-7398-419b-A01F-552FF5411951");
        }


        void IPersistPropertyBag.InitNew()
        {
        }

        void IPersistPropertyBag.Load(IPropertyBag propertyBag, int errorLog)
        {
            object _value = null;
            try
            {
                // A failed read is logged by either catch and then treated like a missing value,
                // since _value stays null.
                propertyBag.Read("Case", out _value, 0);
            }
            catch (ArgumentException ex)
            {

                WriteLogEntry("PipelineCompLogging", ex.Message);
            }
            catch (Exception ex)
            {
                WriteLogEntry("PipelineCompLogging", ex.Message);

            }
            // A new bag with nothing saved, or a read that threw, both end here and fall back to
            // "Lower".
            if (_value == null)
            {
                _case = "Lower";
            }
            else
            {
                _case = _value.ToString();
            }
        }

        void IPersistPropertyBag.Save(IPropertyBag propertyBag, bool clearDirty,bool saveAllProperties)
        {
            object _value = (object)_case;
            // Written under the same "Case" name that Load reads, so the setting survives a save
            // and reload.
            propertyBag.Write("Case", ref _value);
        }
        #endregion

        #region Execute
        IBaseMessage Microsoft.BizTalk.Component.Interop.IComponent.Execute(IPipelineContext pContext, IBaseMessage pInMsg)
        {
            // With no body part, or no original stream, the message is returned unchanged.
            IBaseMessagePart iBmsgPart = pInMsg.BodyPart;
            StringBuilder _documentText=null;
            string xmlNmsp = string.Empty;
            string innerdocumentText = string.Empty;

            if (iBmsgPart != null)
            {
                Stream originalStream = iBmsgPart.GetOriginalDataStream();
                if (originalStream != null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    // Loading reads the whole original stream and holds the entire document in
                    // memory.
                    xmlDoc.Load(originalStream);
                    XmlElement rootElement = xmlDoc.DocumentElement;
                    xmlNmsp = rootElement.NamespaceURI;
                    // For a root written as <ns0:Order xmlns:ns0='urn:x'>, Name is "ns0:Order" and
                    // Prefix is "ns0", so the rebuilt opening tag is <ns0:Order
                    // xmlns:ns0='urn:x'>; a root with no prefix gets a plain xmlns='...' instead.
                    _documentText = new StringBuilder();
                    // The root is rebuilt with its qualified name and its own prefix bound to its
                    // namespace URI; attributes on the root are not carried over.
                    _documentText.Append("<" + rootElement.Name + "  xmlns" + (rootElement.Prefix.Length > 0 ? ":" + rootElement.Prefix : "") + "='" + xmlNmsp + "'>");

                    // Only text and attribute values change case, so names, namespace declarations
                    // and entity references stay as they are.
                    foreach (XmlNode node in rootElement.SelectNodes(".//text() | .//@*"))
                    {
                        // Uppercasing the setting makes "lower" and "Lower" match alike; "Upper"
                        // or any other value turns "abc" into "ABC".
                        if (Case.ToUpper() == "LOWER")
                        {
                            node.Value = node.Value.ToLower();
                        }
                        else
                        {
                            node.Value = node.Value.ToUpper();
                        }
                    }
                    // InnerXml serializes the changed children without the root's own tags, which
                    // the builder wraps around it.
                    innerdocumentText = rootElement.InnerXml;

                    _documentText.Append(innerdocumentText);
                    _documentText.Append("</" + rootElement.Name + ">");
                    // The complete rebuilt document is written to the event log under the
                    // "SyrovanLogs" source.
                    WriteLogEntry("SyrovanLogs", _documentText.ToString());
                    
                    //create a stream with the above text, assign it to
                    //iBmsgPart.Data and return the message
                    byte[] _byteInfo = System.Text.Encoding.UTF8.GetBytes(_documentText.ToString());
                    MemoryStream _outMemStream = new MemoryStream();
                    _outMemStream.Write(_byteInfo, 0, _byteInfo.Length);
                    // Rewinding to zero lets later pipeline stages read the new body from its
                    // start.
                    _outMemStream.Position = 0;
                    iBmsgPart.Data = _outMemStream;
                    // Registering the stream with the pipeline's resource tracker ties its
                    // disposal to the pipeline instead of this method.
                    pContext.ResourceTracker.AddResource(_outMemStream);

                }
                 
            }
            // The same message object is returned, with its body replaced when XML was processed.
            return pInMsg;
            
        }
        #endregion

        // An event log that can't be written fails neither loading nor the message.
        private static void WriteLogEntry(string source, string message)
        {
            try
            {
                EventLog.WriteEntry(source, message);
            }
            catch (Exception)
            {
            }
        }
    }

}
