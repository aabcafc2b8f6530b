using System.Collections.Generic;
using System.Xml.Serialization;

namespace categories.BIM
{
    #region File Extension's classes

    /// <summary>
    /// Файл версии формата (bcf.version архива), например, версия BCF 2.1
    /// </summary>
    [XmlRoot("Version")]
    public class BCFVersion
    {
        /// <summary>Атрибут VersionId: версия BCF-схемы (например, 2.1)</summary>
        [XmlAttribute("VersionId")]
        public string VersionId { get; set; }

        /// <summary>Элемент DetailedVersion: дополнительные сведения о версии</summary>
        [XmlElement("DetailedVersion")]
        public string DetailedVersion { get; set; }		
    }

    /// <summary>
    /// Корневой класс файла project.bcfp
    /// </summary>
    [XmlRoot("ProjectExtension")]
    public class BCFProjectExtension
    {
        /// <summary>Проект BCF (Project): идентификатор и название</summary>
        [XmlElement("Project")]
        public BCFProject Project { get; set; }

        /// <summary>Путь к схеме расширений</summary>
        [XmlElement("ExtensionSchema")]
        public string ExtensionSchema { get; set; }
    }
    
    /// <summary>
    /// Элемент Project файла project.bcfp
    /// </summary>
    public class BCFProject
    {
        /// <summary>Атрибут ProjectId: уникальный идентификатор проекта (обязательно)</summary>
        [XmlAttribute("ProjectId")]
        public string ProjectId { get; set; }

        /// <summary>Элемент Name: название проекта</summary>
        [XmlElement("Name")]
        public string Name { get; set; }
    }
    
    #endregion
    
    #region Folder GUID's classes

    /// <summary>
    /// Корневой класс файла маркапа темы BCF (GUID/markup.bcf)
    /// </summary>
    [XmlRoot("Markup")]
    public class BCFMarkup
    {
        /// <summary>Тема BCF (Topic): GUID, тип, статус, заголовок, описание и комментарий</summary>
        [XmlElement("Topic")]
        public BCFTopic Topic { get; set; }

        /// <summary>Ссылки на точки обзора (Viewpoints): viewpoint.bcfv и snapshot.png</summary>
        [XmlElement("Viewpoints")]
        public List<BCFViewpoint> Viewpoints { get; set; }
    }

    /// <summary>
    /// Элемент Topic файла маркапа
    /// </summary>
    public class BCFTopic
    {
        /// <summary>Конструктор по умолчанию</summary>
        public BCFTopic()
        {

        }

        /// <summary>Конструктор для темы BCF: задает атрибуты Guid, TopicType и TopicStatus</summary>
        /// <param name="guid">GUID темы BCF</param>
        /// <param name="topicType">Тип темы (например, Error, Warning, Clash, Issue)</param>
        /// <param name="topicStatus">Статус темы (например, Active)</param>
        public BCFTopic(string guid, string topicType, string topicStatus)
        {
            // The Guid also becomes the topic folder name in the archive, so it should be unique
            // within one BCF file. Properties left unset stay null, and XmlSerializer omits null
            // attributes and elements, so only filled fields appear in markup.bcf.
            Guid = guid;
            // TopicType and TopicStatus are free strings and are written as given, with no check
            // against a list of allowed values.
            TopicType = topicType;
            TopicStatus = topicStatus;
        }

        /// <summary>Атрибут Guid: уникальный идентификатор темы BCF (имя папки темы)</summary>
        [XmlAttribute("Guid")]
        public string Guid { get; set; }

        /// <summary>Атрибут TopicType: тип темы (замечания по проекту)</summary>
        [XmlAttribute("TopicType")]
        public string TopicType { get; set; }

        /// <summary>Атрибут TopicStatus: статус темы (активное, закрытое и т.п.)</summary>
        [XmlAttribute("TopicStatus")]
        public string TopicStatus { get; set; }
        
        /// <summary>Элемент Title: заголовок темы</summary>
        [XmlElement("Title")]
        public string Title { get; set; }

        /// <summary>Элемент Priority: приоритет темы</summary>
        [XmlElement("Priority")]
        public string Priority { get; set; }

        /// <summary>Элемент Index: числовой индекс темы</summary>
        [XmlElement("Index")]
        public string Index { get; set; }

        /// <summary>Элемент Labels: метки темы</summary>
        [XmlElement("Labels")]
        public string Labels { get; set; }

        /// <summary>Элемент CreationDate: дата создания темы</summary>
        [XmlElement("CreationDate")]
        public string CreationDate { get; set; }

        /// <summary>Элемент CreationAuthor: автор темы</summary>
        [XmlElement("CreationAuthor")]
        public string CreationAuthor { get; set; }

        /// <summary>Элемент ModifiedDate: дата последнего изменения темы</summary>
        [XmlElement("ModifiedDate")]
        public string ModifiedDate { get; set; }

        /// <summary>Элемент ModifiedAuthor: автор последнего изменения темы</summary>
        [XmlElement("ModifiedAuthor")]
        public string ModifiedAuthor { get; set; }

        /// <summary>Элемент DueDate: срок завершения темы</summary>
        [XmlElement("DueDate")]
        public string DueDate { get; set; }

        /// <summary>Элемент AssignedTo: ответственный по теме</summary>
        [XmlElement("AssignedTo")]
        public string AssignedTo { get; set; }

        /// <summary>Элемент Stage: стадия (этап) темы</summary>
        [XmlElement("Stage")]
        public string Stage { get; set; }

        /// <summary>Элемент Description: описание темы</summary>
        [XmlElement("Description")]
        public string Description { get; set; }
    }
	
    /// <summary>
    /// Элемент Viewpoints файла маркапа
    /// </summary>
    public class BCFViewpoint
    {
        /// <summary>Конструктор по умолчанию</summary>
        public BCFViewpoint()
        {
        }

        /// <summary>Конструктор ссылки на точку обзора: устанавливает атрибут Guid</summary>
        /// <param name="guid">GUID точки обзора</param>
        public BCFViewpoint(string guid)
        {
            // This Guid is independent of the topic Guid. Each item of BCFMarkup.Viewpoints is
            // written as its own Viewpoints element, because the list carries XmlElement and so
            // gets no wrapper. Viewpoint and Snapshot should hold viewpoint.bcfv and snapshot.png,
            // the only file names BCF.Serialize writes into a topic folder. Index is a string, so
            // it is written exactly as given, without numeric checks.
            Guid = guid;
        }
        
        /// <summary>Атрибут Guid: идентификатор точки обзора</summary>
        [XmlAttribute("Guid")]
        public string Guid { get; set; }
        
        /// <summary>Элемент Viewpoint: имя файла полных данных точки обзора (viewpoint.bcfv)</summary>
        [XmlElement("Viewpoint")]
        public string Viewpoint { get; set; }

        /// <summary>Элемент Snapshot: имя файла снимка экрана с камерой (snapshot.png)</summary>
        [XmlElement("Snapshot")]
        public string Snapshot { get; set; }

        /// <summary>Элемент Index: порядок точки обзора</summary>
        [XmlElement("Index")]
        public string Index { get; set; }
    }
    
    #endregion
}
