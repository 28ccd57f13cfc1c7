using DataImporterDAO;
using DICommon;
using DICommon.Resources;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using Utility = DICommon.Helper.Utility;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// View model for the wizard step that lists the metadata of the metadata file: each row pairs
    /// an identifier node (the metadata name) with a value node (its value).
    /// </summary>
    public class MetadataUCViewModel : PropertyChangedClass
    {
        /// <summary>
        /// The metadata file loaded by ParseXmlFile. The folder step reads values from it.
        /// </summary>
        public static XmlDocument xmlDocument;

        /// <summary>
        /// The rows of the step, read by the mapping step and the metadata settings window.
        /// </summary>
        public static ObservableCollection<MetadataConfiguration> MetadataConfigurations { get; } = new ObservableCollection<MetadataConfiguration>();

        private string xmlPath;

        public MetadataUCViewModel()
        {
            AddMetadataCommand = new RelayCommand<object>(DoAddMetadata);
            DeleteMetadataCommand = new RelayCommand<object>(DoDeleteMetadata, CanDeleteMetadata);
            ConfigureMetadataCommand = new RelayCommand<object>(DoConfigureMetadata);
            // The settings window sends its result with the XPath of the row it was opened for.
            Messenger.Default.Register<NotificationMessage<MetadataSetting>>(this, (message) =>
            {
                switch (message.Notification)
                {
                    case "SelectedMetadataSettings":
                        MetadataConfiguration configuration = MetadataConfigurations.FirstOrDefault(c => c.MetatadataXPath == message.Content.MetatadataXPath);
                        if (configuration != null)
                        {
                            configuration.MetadataSetting = message.Content;
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Path of the XML file to load. Empty in edit mode when the file stored with the
        /// configuration is kept.
        /// </summary>
        public string XmlPath
        {
            get { return xmlPath; }
            set
            {
                xmlPath = value;
                OnPropertyChanged(nameof(XmlPath));
            }
        }

        public ObservableCollection<MetadataConfiguration> Configurations
        {
            get { return MetadataConfigurations; }
        }

        public ICommand AddMetadataCommand { get; set; }
        public ICommand DeleteMetadataCommand { get; set; }
        public ICommand ConfigureMetadataCommand { get; set; }

        /// <summary>
        /// Loads the XML file (XmlPath, or the file stored with the edited configuration), builds
        /// its nodes and starts the rows again: in edit mode from the stored metadata, otherwise
        /// with one empty row. An invalid file throws.
        /// </summary>
        public void ParseXmlFile()
        {
            try
            {
                XmlDocument document = new XmlDocument();
                if (!string.IsNullOrEmpty(XmlPath))
                {
                    document.Load(XmlPath);
                }
                else
                {
                    using (MemoryStream stream = new MemoryStream(MainScreenViewModel.Configuration.FileData))
                    {
                        document.Load(stream);
                    }
                }
                xmlDocument = document;

                List<Node> nodes = new List<Node>();
                AddNodes(xmlDocument, string.Empty, nodes, new HashSet<string>());
                GlobalNodes.Instance.NodesCollection = nodes;

                MetadataConfigurations.Clear();
                if (MainScreenViewModel.EditMode && MainScreenViewModel.WizardConfiguration?.Metadatas != null)
                {
                    foreach (Metadata metadata in MainScreenViewModel.WizardConfiguration.Metadatas)
                    {
                        MetadataConfiguration configuration = LoadMetadataConfiguration(metadata, nodes);
                        if (configuration != null)
                        {
                            MetadataConfigurations.Add(configuration);
                        }
                    }
                }
                if (MetadataConfigurations.Count == 0)
                {
                    MetadataConfigurations.Add(new MetadataConfiguration());
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format(Resource.DataImporter_ErrorLoadingMetadataFile, XmlPath), GetType(), ex);
                throw;
            }
        }

        /// <summary>
        /// Finds the identifier and value nodes that give back a stored metadata (same name, same
        /// XPath). Null when the file holds no such pair.
        /// </summary>
        private static MetadataConfiguration LoadMetadataConfiguration(Metadata metadata, List<Node> nodes)
        {
            foreach (Node identifier in nodes.Where(n => n.Text == metadata.IdDMS))
            {
                MetadataConfiguration configuration = new MetadataConfiguration { SelectedIdentifier = identifier };
                Node value = configuration.ValidNodesCollection.FirstOrDefault(v => Utility.QueryMetadataValue(identifier, v) == metadata.MetadataXPath);
                if (value != null)
                {
                    configuration.SelectedValue = value;
                    configuration.MetadataSetting = metadata.MetadataSettings;
                    return configuration;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one node per element (its name), attribute (its name), attribute value and text of
        /// the file, each path and text once.
        /// </summary>
        private static void AddNodes(XmlNode parent, string parentPath, List<Node> nodes, HashSet<string> added)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    string path = parentPath + "/" + child.Name;
                    AddNode(CreateNode("Element", child.Name, path), nodes, added);
                    foreach (XmlAttribute attribute in child.Attributes)
                    {
                        AddNode(CreateNode("Attribut", attribute.Name, path + "/@" + attribute.Name), nodes, added);
                        AddNode(CreateNode("AttributText", attribute.Value, path + "/@" + attribute.Name + "/" + attribute.Value), nodes, added);
                    }
                    AddNodes(child, path, nodes, added);
                }
                else if ((child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA) && !string.IsNullOrWhiteSpace(child.Value))
                {
                    AddNode(CreateNode(child.NodeType == XmlNodeType.Text ? "Text" : "CDATA", child.Value, parentPath + "/" + child.Value), nodes, added);
                }
            }
        }

        private static void AddNode(Node node, List<Node> nodes, HashSet<string> added)
        {
            if (added.Add(node.Type + "|" + node.Path + "|" + node.Text))
            {
                nodes.Add(node);
            }
        }

        /// <summary>
        /// Type and Text are set before Path, whose setter reads them.
        /// </summary>
        private static Node CreateNode(string type, string text, string path)
        {
            string typeTranslated;
            switch (type)
            {
                case "Element":
                    typeTranslated = Resource.DataImporter_MetadataTypeElement;
                    break;
                case "Attribut":
                    typeTranslated = Resource.DataImporter_MetadataTypeAttribute;
                    break;
                case "AttributText":
                    typeTranslated = Resource.DataImporter_MetadataTypeAttributeValue;
                    break;
                default:
                    typeTranslated = Resource.DataImporter_MetadataTypeText;
                    break;
            }
            return new Node
            {
                Type = type,
                Text = text,
                TypeTranslated = typeTranslated,
                TooltipTemplate = Resource.DataImporter_MetadataTooltip ?? "{0}",
                Path = path,
                IsEnabled = true
            };
        }

        /// <summary>
        /// The value nodes of the record of an identifier, taken from its first occurrence in the
        /// file: the texts and attributes of the identifier's element (an element or attribute
        /// identifier) or of the element its query selects (an attribute value or text identifier),
        /// and of their children. An attribute gives a node whose text is its value and whose path ends with
        /// "@name", so that the XPath built from it selects the attribute.
        /// </summary>
        internal static List<Node> GetValueNodes(Node identifier)
        {
            List<Node> nodes = new List<Node>();
            if (identifier == null || xmlDocument == null)
            {
                return nodes;
            }
            XmlNode record = null;
            try
            {
                string recordXPath = identifier.Query;
                if (identifier.Type == "Element")
                {
                    recordXPath = identifier.Path;
                }
                else if (identifier.Type == "Attribut")
                {
                    recordXPath = identifier.Path.Substring(0, identifier.Path.LastIndexOf("/@"));
                }
                record = xmlDocument.SelectSingleNode(recordXPath);
            }
            catch (Exception ex)
            {
                LogManager.Debug("No record for identifier " + identifier.Path, typeof(MetadataUCViewModel), ex);
            }
            if (record == null)
            {
                return nodes;
            }

            string recordPath = string.Empty;
            for (XmlNode node = record; node != null && node.NodeType == XmlNodeType.Element; node = node.ParentNode)
            {
                recordPath = "/" + node.Name + recordPath;
            }
            AddValueNodes(record, recordPath, nodes, new HashSet<string>());
            return nodes;
        }

        private static void AddValueNodes(XmlNode element, string path, List<Node> nodes, HashSet<string> added)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                AddNode(CreateNode("Attribut", attribute.Value, path + "/@" + attribute.Name), nodes, added);
            }
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    AddValueNodes(child, path + "/" + child.Name, nodes, added);
                }
                else if ((child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA) && !string.IsNullOrWhiteSpace(child.Value))
                {
                    AddNode(CreateNode(child.NodeType == XmlNodeType.Text ? "Text" : "CDATA", child.Value, path + "/" + child.Value), nodes, added);
                }
            }
        }

        private void DoAddMetadata(object obj)
        {
            MetadataConfigurations.Add(new MetadataConfiguration());
        }

        /// <summary>
        /// Removes the row passed as parameter; the last row is kept.
        /// </summary>
        private void DoDeleteMetadata(object obj)
        {
            if (MetadataConfigurations.Count > 1)
            {
                MetadataConfigurations.Remove(obj as MetadataConfiguration);
            }
        }

        private bool CanDeleteMetadata(object obj)
        {
            return MetadataConfigurations.Count > 1;
        }

        /// <summary>
        /// Opens the settings window of the row; its result comes back as "SelectedMetadataSettings".
        /// </summary>
        private void DoConfigureMetadata(object obj)
        {
            MetadataConfiguration configuration = obj as MetadataConfiguration;
            if (configuration != null && !string.IsNullOrEmpty(configuration.MetatadataXPath))
            {
                new Views.Windows.ConfigureMetadata(configuration.MetatadataXPath).ShowDialog();
            }
        }

        /// <summary>
        /// Back to the file step.
        /// </summary>
        public void DoButtonPrevious(object window)
        {
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabGenericFileLoaderEnabled = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMetadataEnabled = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabGenericFileLoaderSelected = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMetadataSelected = false;
        }

        /// <summary>
        /// Every row needs an identifier and a value.
        /// When all rows are valid it moves to the mapping step and asks it to load.
        /// </summary>
        public bool DoButtonNext(object window)
        {
            foreach (MetadataConfiguration configuration in MetadataConfigurations)
            {
                if (configuration.SelectedIdentifier == null)
                {
                    configuration.IsValid = false;
                    configuration.ErrorMessage = Resource.DataImporterUI_Wizard_FolderUC_EmptyIdentifierMessage;
                }
                else if (configuration.SelectedValue == null)
                {
                    configuration.IsValid = false;
                    configuration.ErrorMessage = Resource.DataImporterUI_Wizard_FolderUC_EmptyValueMessage;
                }
                else
                {
                    configuration.IsValid = true;
                    configuration.ErrorMessage = string.Empty;
                }
            }
            if (MetadataConfigurations.Any(c => !c.IsValid))
            {
                return false;
            }

            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMetadataEnabled = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMappingEnabled = true;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMetadataSelected = false;
            ((window as Pages.Wizard.MainScreen).DataContext as MainScreenViewModel).TabMappingSelected = true;
            Messenger.Default.Send(new NotificationMessage("LoadMappingData"));
            return true;
        }
    }
}
