/*
 * Builds single-element XML request bodies for the cloud server API. Each Build method creates a
 * root element in the API namespace through AddElement, then adds attributes through AddAttribute,
 * which targets the latest root. Create-server and shared-IP-group requests also add child
 * elements. Callers read the result from MainXmlDocument, so one instance serves one request.
 * XmlDocument allows only one document element, so a second Build call on the same instance
 * throws.
 */
using System;
using System.Xml;
using Gallerel.CloudServer.Elements;
using Gallerel.CloudServer.Elements.Config;
using Gallerel.CloudServer.Elements.CloudServerEntities;



namespace Gallerel.CloudServer.Elements.Common
{
public class CreateXMLDocument
{
    #region PRIVATE CLASS MEMBERS

    /// <summary>
    /// Latest element created by AddElement; AddAttribute, AddMetaDataSubElement and
    /// AddServerSubElement all attach to it.
    /// </summary>
    private XmlElement rootElement;

    // USED TO MANAGE METADATA SPECIFIC ELEMENTS
    private XmlElement metadata;

    // USED TO LINK A SERVER TO A SHARED IP ADDRESS
    private XmlElement serverElement;

    #endregion PRIVATE CLASS MEMBERS

    private const string GaldeRelURL = "http://docs.galderel.com/servers/api/v1.0";
    private const string VSAddInCreatedByText = "Created By Visual Studio Add In Client";

    /// <summary>
    /// Public so the caller can send or save the built request.
    /// </summary>
    public XmlDocument MainXmlDocument = null;

    public CreateXMLDocument()
    {
        MainXmlDocument = new XmlDocument();
    }

    /// <summary>
    /// A server id of "0" means no server is linked, so the server child element is left out.
    /// </summary>
    public void BuildCreateSharedIPGroupRequest(string _sharedIpGroupName, string _serverId)
    {
        AddElement("sharedIpGroup");
        AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
        AddAttribute("name",  _sharedIpGroupName);
        if(_serverId.Equals("0"))
            return;

        AddServerSubElement(_serverId);
    }

    public void BuildShareIPGroupRequest(string _ipGroupId, bool _configure)
    {
        AddElement("shareIp");
        AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
        AddAttribute("sharedIpGroupId", _ipGroupId);
        // The flag is written as the text "true" or "false" in configureServer.
        if(_configure == true)
            AddAttribute("configureServer", "true");
        else
            AddAttribute("configureServer", "false");
    }

    public void BuildCreateImageRequest(string imageName, string ServerId)
    {
        AddElement("image");
        AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
        AddAttribute("name", imageName);
        AddAttribute("serverId", ServerId);
    }

    public void BuildChangePasswordRequest(string _name, string _adminPass)
    {
        AddElement("server");
        AddAttribute("xmlns"  , CreateXMLDocument.GaldeRelURL);
        AddAttribute("name", _name);
        AddAttribute("adminPass", _adminPass);
    }

    /// <summary>
    /// Only the request type shapes the body: RebootServerHard gives type HARD, and every other
    /// value gives SOFT.
    /// </summary>
    public void BuildRebootServerRequest(string _serverName, CloudServerRequests.CloudServerRequestTypes reqType)
    {
        AddElement("reboot");
        AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
        if(reqType == CloudServerRequests.CloudServerRequestTypes.RebootServerHard)
            AddAttribute("type", "HARD");
        else
            AddAttribute("type", "SOFT");
    }

    public void BuildRebuildServerRequest(int _imageId)
    {
        AddElement("rebuild");
        AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
        AddAttribute("imageId", _imageId.ToString());
    }

    /// <summary>
    /// sharedIpGroupId is added only when it is set. A metadata element, with one meta child per
    /// item, is added only when the list is non-empty. MetaDataList must not be null.
    /// </summary>
    public void BuildCreateServerRequest(Server aServer)
    {
        AddElement("server");
        AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
        AddAttribute("name", aServer.Name);
        AddAttribute("imageId", aServer.ImageId.ToString());
        AddAttribute("flavorId", aServer.FlavorId.ToString());

        if(String.IsNullOrEmpty(aServer.SharedIPGroupId) == false)
            AddAttribute("sharedIpGroupId", aServer.SharedIPGroupId);

        // IF THERE ARE ANY METADATA ITEMS... ADD THEM HERE
        if (aServer.MetaDataList.Count > 0)
        {
            AddMetaDataSubElement();
            foreach (GalleRelMetaData curMeta in aServer.MetaDataList)
            {
                // Each item becomes a meta element whose key attribute holds MetaKey and whose
                // text holds MetaValue.
                AddMetaKey(curMeta.MetaKey, curMeta.MetaValue);
            }
        }
    }

    /// <summary>
    /// The element is chosen by request type, and only ReSizeServer carries flavorId. Any other
    /// type adds nothing and leaves the document empty.
    /// </summary>
    public void BuildReSizeServerRequest(int _flavorId, CloudServerRequests.CloudServerRequestTypes reqType)
    {
        switch(reqType)
        {
            case CloudServerRequests.CloudServerRequestTypes.ReSizeServer:
                AddElement("resize");
                AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
                AddAttribute("flavorId", _flavorId.ToString());
                break;

            case CloudServerRequests.CloudServerRequestTypes.ConfirmServerResize:
                AddElement("confirmResize");
                AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
                break;

            case CloudServerRequests.CloudServerRequestTypes.RevertServerResize:
                AddElement("revertResize");
                AddAttribute("xmlns", CreateXMLDocument.GaldeRelURL);
                break;

            default:
                break;
        }

    }

    /// <summary>
    /// Writes the current document to a fixed local path, overwriting any file already there.
    /// </summary>
    public void SaveDocumentToTempDirectory()
    {
        MainXmlDocument.Save(@"c:\temp\madXML.xml");
    }

    #region Private Methods

    /// <summary>
    /// Creates the element in the API namespace, appends it as the document root and makes it the
    /// new rootElement.
    /// </summary>
    private void AddElement(string elementName)
    {
        rootElement = MainXmlDocument.CreateElement(elementName, GaldeRelURL);
        MainXmlDocument.AppendChild(rootElement);
    }

    private void AddAttribute(string _attr2AddName, string _attr2AddValue)
    {
        XmlAttribute att = MainXmlDocument.CreateAttribute(_attr2AddName);
        att.Value = _attr2AddValue;
        rootElement.Attributes.Append(att);
    }

    /// <summary>
    /// AddMetaDataSubElement must run first, because this method appends to the metadata field.
    /// </summary>
    private void AddMetaKey(string metaKey2Add, string metaValue2Add)
    {
        XmlElement  meta = MainXmlDocument.CreateElement("meta", GaldeRelURL);
        meta.InnerText = metaValue2Add;
        metadata.AppendChild(meta);

        XmlAttribute att = MainXmlDocument.CreateAttribute("key");
        att.Value = metaKey2Add;
        meta.Attributes.Append(att);
    }

    private void AddMetaDataSubElement()
    {
        metadata = MainXmlDocument.CreateElement("metadata", GaldeRelURL);
        rootElement.AppendChild(metadata);
    }
        
    private void AddServerSubElement(string idValue2Add)
    {
        serverElement = MainXmlDocument.CreateElement("server", GaldeRelURL);
        rootElement.AppendChild(serverElement);

        XmlAttribute att = MainXmlDocument.CreateAttribute("id");
        att.Value = idValue2Add;
        serverElement.Attributes.Append(att);
    }

    #endregion Private Methods
}
}
