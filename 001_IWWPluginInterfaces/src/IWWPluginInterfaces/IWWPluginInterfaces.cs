using System;
using System.Xml;

namespace IWWPluginInterfaces
{
    /// <summary>
    /// Messages passed from the Feature to the Installer Framework shall be in XML format.
    /// Get the XML format message text by calling the CreateXmlMessage method.
    /// CreateXmlMessage msg = new CreateXmlMessage();
    /// string xml = msg.CreateXmlMessage(name, event...);
    /// call GetHostInfo(msg.ToString());
    /// </summary>
    public class CreateMessage
    {
        /// <summary>
        /// productName and feature are set in the constructor.
        /// </summary>
        /// <param name="product">productName</param>
        /// <param name="feature">featureName</param>
        public CreateMessage(string product, string feature)
        {
            productName = product;
            featureName = feature;
            xmlDoc = new XmlDocument();
        }

        private string productName;
        private string featureName;

        private XmlDocument xmlDoc;

        #region "Create XML Message format"

        /// <summary>
        /// Logged on user name.
        /// </summary>
        private string msgUser;
        /// <summary>
        /// Write-only; values are read only by the parameterless CreateXmlMessage overload.
        /// </summary>
        public string MsgUser
        {
            set { msgUser = value; }
        }

        /// <summary>
        /// Long Format message.
        /// </summary>
        private string msgLongMsg;
        public string MsgLongMsg
        {
            set { msgLongMsg = value; }
        }

        /// <summary>
        /// string time of message created.
        /// </summary>
        private string msgTime;
        public string MsgTime
        {
            set { msgTime = value; }
        }

        /// <summary>
        /// Short Format message.
        /// </summary>
        private string msgShortMsg;
        public string MsgShortMsg
        {
            set { msgShortMsg = value; }
        }

        /// <summary>
        /// Possible Actions
        /// </summary>
        private string msgAction;
        public string MsgAction
        {
            set { msgAction = value; }
        }

        /// <summary>
        /// Type of Message : Error/Warning/Info/Question
        /// </summary>
        private string msgMessageType;
        public string MsgMessageType
        {
            set { msgMessageType = value; }
        }

        /// <summary>
        /// The created xml messages string.
        /// </summary>
        /// <returns>the xml string message</returns>
        public string CreateXmlMessage()
        {
            return this.CreateXmlMessage(msgUser, msgLongMsg, msgTime, msgShortMsg, msgAction, msgMessageType);
        }
        
        /// <summary>
        /// Creates a node, sets its text and returns the node
        /// </summary>
        /// <param name="nodeName">name of the node</param>
        /// <param name="nodeText">text of the node</param>
        /// <returns>created node with given name and text</returns>
        private XmlNode CreateSubNode(string nodeName, string nodeText)
        {
            // A null nodeText yields an empty element rather than an exception.
            XmlNode node = xmlDoc.CreateElement(nodeName);
            XmlText nodeTextObj = xmlDoc.CreateTextNode(nodeText);
            node.AppendChild(nodeTextObj);
            return node;
        }


        /// <summary>
        /// The created xml messages string.
        /// </summary>
        /// <param name="user">logged on user name</param>
        /// <param name="longMsg">the message to show in the long format</param>
        /// <param name="time">string time of message created</param>
        /// <param name="shortMsg">the message to show in the short format</param>
        /// <param name="action">possible actions on the message</param>
        /// <param name="messageType">type of message</param>
        /// <returns>the xml string message</returns>
        public string CreateXmlMessage(string user, string longMsg, string time, string shortMsg, string action, string messageType)
        {
            // Shape produced: Product holding ProductName and Feature, and Feature holding
            // FeatureName, UserName, LongMessage, Time, ShortMessage, Action and MessageType in
            // that order.
            XmlElement product = xmlDoc.CreateElement("Product");
            // Product becomes the document element, and a document accepts only one, so a second
            // call on the same instance throws; create a new CreateMessage for each message.
            xmlDoc.AppendChild(product);

            XmlNode node = CreateSubNode("ProductName", productName);
            product.AppendChild(node);

            XmlElement feature = xmlDoc.CreateElement("Feature");
            product.AppendChild(feature);

            node = CreateSubNode("FeatureName", featureName);
            feature.AppendChild(node);

            node = CreateSubNode("UserName", user);
            feature.AppendChild(node);

            node = CreateSubNode("LongMessage", longMsg);
            feature.AppendChild(node);

            node = CreateSubNode("Time", time);
            feature.AppendChild(node);

            node = CreateSubNode("ShortMessage", shortMsg);
            feature.AppendChild(node);

            node = CreateSubNode("Action", action);
            feature.AppendChild(node);

            node = CreateSubNode("MessageType", messageType);
            feature.AppendChild(node);

            // InnerXml serializes the whole document with no XML declaration, and text content is
            // escaped.
            return xmlDoc.InnerXml;
        }
        
        #endregion
    }

    /// <summary>
    /// The Message Types constants
    /// </summary>
    public class MessageType
    {
        public const string Info = "Info";
        public const string Warning = "Warning";
        public const string Error = "Error";
    }

    /// <summary>
    /// Interface each of the feature should implement in order to configure thru Installer
    /// (Windows Setup programs or feature specific CLI program i.e., cli.exe)
    /// </summary>
    public interface IWWFeature
    {
        //Bool property which indicates if configuration should be called by Framework
        //If Feature returns false, Configure method will never be invoked by the Framework
        bool ConfigurationAllowed { get; }

        //Hosting environment should support this callback.
        //Hosting environment (Windows Setup program or cli program) should create a object of the class
        //implementing IWWFeatureHost interface.
        //IWWFeature uses this host interface to communicate some key information pertaining to hosting environment.
        //For example, version of the product being upgraded (this information will help in doing some kind of selective configuration)
        //For example, if it is windows setup and action is install -> Do preferred installation
        //For example, if it is cli program configure with defaults -> do as told...
        //All those kind of information can be retrieved by calling methods defined in the IWWFeatureHost interface.
        IWWFeatureHost Host { get; set; }

        //Method to retrieve feature attributes
        string GetAttribute(String attributename);
        
        //Method to trigger the actual configuration of the feature
        void Configure();
        
        //Generally, initialize UI control, GetHostInfo...
        void Initialize();
        
        //Generally, LoadFeature UI
        void LoadFeature();
        
        //This method is for reserving... It might be used to Cleanup the feature in future.
        void UnConfigure();
    }

    /// <summary>
    /// Interface which helps maintaining supported language in sync when the Host supports language configuration
    /// </summary>
    public interface IWWFeatureCulture : IWWFeature
    {
        void SetAttribute(String attributename, String value);
    }
    
    /// <summary>
    /// Callbacks that host (Windows Installer or cli program) should implement to support IWWFeature.
    /// It should be noted that, IWWFeature will not work with the Host that doesnot support this Callback.
    /// </summary>
    public interface IWWFeatureHost
    {
        /// <summary>
        /// Method to retrieve installer related information.
        /// </summary>
        /// <param name="request">Name of the entity user wants to know.</param>
        /// <param name="data1">extra information specific to the request</param>
        /// <param name="data2">extra information specific to the request</param>
        /// <returns></returns>
        string GetHostInfo(string request, string data1, string data2);
    }
}
