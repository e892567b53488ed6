namespace Valmebex.ATSMS.Remote.SMS
{
    using System.Xml;

    /// <summary>
    /// An object that saves itself as one XML element and loads itself back from it.
    /// </summary>
    public interface IPersistXML
    {
        /// <summary>
        /// Reads the object's element from the reader; false when it could not be read.
        /// </summary>
        bool Load(XmlReader xmlReader);

        /// <summary>
        /// Appends the object's element to the parent; false when it could not be written.
        /// </summary>
        bool Save(XmlElement xmlParentElement, out XmlNode newNode);

        /// <summary>
        /// The name of the object's element.
        /// </summary>
        string XMLElementTag();
    }
}
