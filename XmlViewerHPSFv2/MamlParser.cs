/*
 * Turns a MAML help topic XML file into WPF controls inside a MamlWindow. The constructor loads
 * the topic through setPath. It then builds tables that map each parent element ID to the child
 * element names allowed under it. parseMAML walks the XML tree recursively, checks each child's
 * name against its parent's table, and calls addControl before visiting that element's children.
 * Container elements (table, row, list, faqEntry, procedure) set shared cursor fields that their
 * children's calls then read, so the depth-first, document-order walk is required. Hyperlinks
 * built here use link_RequestNavigate, which picks its action from the URI prefix: it opens the
 * help viewer, starts a process, or reloads the window with a new parser for another topic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using XmlViewerHPSFv2.Controls;
using HelpPane;

namespace XmlViewerHPSFv2
{
    /// <summary>
    /// One instance per loaded topic. It holds the parsed document, the namespace manager and the
    /// layout cursor state that addControl changes while parseMAML walks the tree, so one instance
    /// should render one document at a time.
    /// </summary>
    class MamlParser
    {
        /// <summary>
        /// Element IDs. Each known MAML element name maps to one of these, and the elements that
        /// can contain children also key a child dictionary in dictionaryTable. IDs with no
        /// dictionary (title, summary, embedObject and the other leaf IDs) accept only text
        /// children: any element under them makes parseMAML return false.
        /// </summary>
        private const int ROOTID = 0;
        private const int FAQID = 1;
        private const int PROCEDURALID = 2;
        private const int TITLEID = 3;
        private const int INTRODUCTIONID = 4;
        private const int FAQDIVID = 5;
        private const int RELATEDLINKSID = 6;
        private const int FAQENTRYID = 7;
        private const int ALERTSETID = 8;
        private const int PARAID = 9;
        private const int NAVIGATIONLINKID = 10;
        private const int QUESTIONID = 11;
        private const int ANSWERID = 12;
        private const int ALERTID = 13;
        private const int SHELLEXECUTELINKID = 14;
        private const int UIID = 15;
        private const int EMBEDOBJECTID = 16;
        private const int GLOSSARYENTRYLINKID = 17;
        private const int USERINPUTID = 18;
        private const int LISTID = 19;
        private const int PROCEDUREID = 20;
        private const int TABLEID = 21;
        private const int STEPID = 22;
        private const int LISTITEMID = 23;
        private const int TABLEHEADERID = 24;
        private const int TABLEFOOTERID = 25;
        private const int ROWID = 26;
        private const int HEADERENTRYID = 27;
        private const int FOOTERENTRYID = 28;
        private const int ENTRYID = 29;
        private const int CONTENTID = 30;
        private const int ALERTINLINEID = 31;
        private const int SUMMARYID = 32;
        private const int TUTORIALID = 33;
        private const int SECTIONSID = 34;
        private const int SECTIONID = 35;
        private const int NEWTERMID = 36;
        
        /// <summary>
        /// Shared by all instances. loadNewFile appends the parser whose nav: link was followed, so
        /// the list holds earlier topics in the order they were left.
        /// </summary>
        public static List<MamlParser> contentList = new List<MamlParser>();

        /// <summary>
        /// Resolves the df prefix used by every SelectNodes and SelectSingleNode call. It is built
        /// in setPath from docToParse's name table.
        /// </summary>
        private XmlNamespaceManager nm;
        /// <summary>
        /// Row and column of the last grid cell used in currentTable. A value of -1 means none yet,
        /// so the first increment gives index 0.
        /// </summary>
        private int currentTableRow = -1;
        private int currentTableColumn = -1;
        /// <summary>
        /// Last row used in currentList's grid. LISTID resets it to -1.
        /// </summary>
        private int currentListRow = -1;
        /// <summary>
        /// Running number for procedure steps and ordered list items. PROCEDUREID and ordered
        /// LISTID reset it, and each numbered step or item increments it before display.
        /// </summary>
        private int stepIndex = 0;
        /// <summary>
        /// Set by LISTID from class="ordered". It picks between "N. " numbers and bullets for list
        /// item markers.
        /// </summary>
        private bool orderedList = false;
        /// <summary>
        /// True only while the children of a faqEntry are walked. It sends titles, lists, tables
        /// and plain paragraphs into currentExpander's answer panel instead of the window.
        /// </summary>
        private bool inExpander = false;
        /// <summary>
        /// listItemNum counts listItem elements seen in the current list. currentlistItem is the
        /// item that last received a marker. When they differ, the next listItem paragraph is that
        /// item's first one and gets a marker row. When they are equal, more paragraphs of the same
        /// item get rows with no marker.
        /// </summary>
        private int listItemNum = 0;
        private int currentlistItem = 0;
        /// <summary>
        /// Containers created by FAQENTRYID, TABLEID and LISTID. Later child elements add their
        /// controls to the most recently created one.
        /// </summary>
        private MAMLAccordion currentExpander;
        /// <summary>
        /// Paragraph control being filled. STEPID preloads it with a step number so that the step's
        /// next paragraph is appended after that number.
        /// </summary>
        private MAMLPara currentPara;
        private MAMLTable currentTable;
        private MAMLTable currentList;
        /// <summary>
        /// Supplies the language, application paths and image paths used to resolve files.
        /// </summary>
        private csSettings SFSettings = new csSettings();

        /// <summary>
        /// Topic ID this parser was created for. setPath also copies it into the application
        /// properties.
        /// </summary>
        public string _topicID;
        /// <summary>
        /// Filled only in loadNewFile, with the document this parser published before a new parser
        /// replaced it.
        /// </summary>
        public XmlDocument xmlDoc;

        /// <summary>
        /// The loaded topic document. setPath loads it and publishes it as the "xmlDoc" application
        /// property.
        /// </summary>
        private XmlDocument docToParse = new XmlDocument();
        
        /// <summary>
        /// Each dictionary maps the element names allowed as children of one parent element to
        /// their IDs. A name missing from the parent's dictionary stops the whole parse.
        /// </summary>
        Dictionary<string, int> rootDictionary = new Dictionary<string, int>();
        Dictionary<string, int> faqDictionary = new Dictionary<string, int>();
        Dictionary<string, int> proceduralDictionary = new Dictionary<string, int>();
        Dictionary<string, int> introductionDictionary = new Dictionary<string, int>();
        Dictionary<string, int> faqDivDictionary = new Dictionary<string, int>();
        Dictionary<string, int> relatedLinksDictionary = new Dictionary<string, int>();
        Dictionary<string, int> faqEntryDictionary = new Dictionary<string, int>();
        Dictionary<string, int> alertSetDictionary = new Dictionary<string, int>();
        Dictionary<string, int> paraDictionary = new Dictionary<string, int>();
        Dictionary<string, int> questionDictionary = new Dictionary<string, int>();
        Dictionary<string, int> answerDictionary = new Dictionary<string, int>();
        Dictionary<string, int> procedureDictionary = new Dictionary<string, int>();
        Dictionary<string, int> listDictionary = new Dictionary<string, int>();
        Dictionary<string, int> listItemDictionary = new Dictionary<string, int>();
        Dictionary<string, int> tableDictionary = new Dictionary<string, int>();
        Dictionary<string, int> tableHeaderDictionary = new Dictionary<string, int>();
        Dictionary<string, int> tableFooterDictionary = new Dictionary<string, int>();
        Dictionary<string, int> rowDictionary = new Dictionary<string, int>();
        Dictionary<string, int> entryDictionary = new Dictionary<string, int>();
        Dictionary<string, int> headerEntryDictionary = new Dictionary<string, int>();
        Dictionary<string, int> footerEntryDictionary = new Dictionary<string, int>();
        Dictionary<string, int> contentDictionary = new Dictionary<string, int>();
        Dictionary<string, int> stepDictionary = new Dictionary<string, int>();
        Dictionary<string, int> alertDictionary = new Dictionary<string, int>();
        Dictionary<string, int> tutorialDictionary = new Dictionary<string, int>();
        Dictionary<string, int> sectionsDictionary = new Dictionary<string, int>();
        Dictionary<string, int> sectionDictionary = new Dictionary<string, int>();

        /// <summary>
        /// Parent element ID to that parent's child dictionary. parseMAML uses it to find which
        /// names are valid under the element being walked.
        /// </summary>
        Dictionary<int, Dictionary<string, int>> dictionaryTable = new Dictionary<int, Dictionary<string, int>>();

        /// <summary>
        /// setPath runs first, so the document is loaded and nm exists before any parse. If the
        /// load throws, the tables are never built.
        /// </summary>
        public MamlParser(string topicID, string pathOverride)
        {
            setPath(topicID, pathOverride);
            dictionaryTable.Add(ROOTID, rootDictionary);
            dictionaryTable.Add(FAQID, faqDictionary);
            dictionaryTable.Add(INTRODUCTIONID, introductionDictionary);
            dictionaryTable.Add(FAQDIVID, faqDivDictionary);
            dictionaryTable.Add(RELATEDLINKSID, relatedLinksDictionary);
            dictionaryTable.Add(FAQENTRYID, faqEntryDictionary);
            dictionaryTable.Add(ALERTSETID, alertSetDictionary);
            dictionaryTable.Add(PARAID, paraDictionary);
            dictionaryTable.Add(QUESTIONID, questionDictionary);
            dictionaryTable.Add(ANSWERID, answerDictionary);
            dictionaryTable.Add(PROCEDUREID, procedureDictionary);
            dictionaryTable.Add(LISTID, listDictionary);
            dictionaryTable.Add(LISTITEMID, listItemDictionary);
            dictionaryTable.Add(TABLEID, tableDictionary);
            dictionaryTable.Add(TABLEHEADERID, tableHeaderDictionary);
            dictionaryTable.Add(TABLEFOOTERID, tableFooterDictionary);
            dictionaryTable.Add(ROWID, rowDictionary);
            dictionaryTable.Add(ENTRYID, entryDictionary);
            dictionaryTable.Add(HEADERENTRYID, headerEntryDictionary);
            dictionaryTable.Add(FOOTERENTRYID, footerEntryDictionary);
            dictionaryTable.Add(PROCEDURALID, proceduralDictionary);
            dictionaryTable.Add(CONTENTID, contentDictionary);
            dictionaryTable.Add(STEPID, stepDictionary);
            dictionaryTable.Add(ALERTID, alertDictionary);
            dictionaryTable.Add(TUTORIALID, tutorialDictionary);
            dictionaryTable.Add(SECTIONSID, sectionsDictionary);
            dictionaryTable.Add(SECTIONID, sectionDictionary);

            // Consulted only for the document element (parentIndex -1), so a topic's root must be
            // faq, procedural or tutorial or nothing is rendered.
            rootDictionary.Add("faq", FAQID);
            rootDictionary.Add("procedural", PROCEDURALID);
            rootDictionary.Add("tutorial", TUTORIALID);

            faqDictionary.Add("title", TITLEID);
            faqDictionary.Add("introduction", INTRODUCTIONID);
            faqDictionary.Add("faqDiv", FAQDIVID);
            faqDictionary.Add("relatedLinks", RELATEDLINKSID);
            faqDictionary.Add("faqEntry", FAQENTRYID);
            faqDictionary.Add("alertSet", ALERTSETID);

            proceduralDictionary.Add("title", TITLEID);
            proceduralDictionary.Add("content", CONTENTID);

            tutorialDictionary.Add("title", TITLEID);
            tutorialDictionary.Add("introduction", INTRODUCTIONID);
            tutorialDictionary.Add("content", CONTENTID);

            // Under content, every element name other than these six makes the parse fail.
            contentDictionary.Add("para", PARAID);
            contentDictionary.Add("alertSet", ALERTSETID);
            contentDictionary.Add("list", LISTID);
            contentDictionary.Add("table", TABLEID);
            contentDictionary.Add("procedure", PROCEDUREID);
            contentDictionary.Add("sections", SECTIONSID);

            introductionDictionary.Add("para", PARAID);
            introductionDictionary.Add("alertSet", ALERTSETID);
            introductionDictionary.Add("list", LISTID);
            introductionDictionary.Add("procedure", PROCEDUREID);
            introductionDictionary.Add("sections", SECTIONSID);

            faqDivDictionary.Add("title", TITLEID);
            faqDivDictionary.Add("faqEntry", FAQENTRYID);
            faqDivDictionary.Add("alertSet", ALERTSETID);
            faqDivDictionary.Add("introduction", INTRODUCTIONID);

            relatedLinksDictionary.Add("navigationLink", NAVIGATIONLINKID);
            relatedLinksDictionary.Add("title", TITLEID);

            faqEntryDictionary.Add("question", QUESTIONID);
            faqEntryDictionary.Add("answer", ANSWERID);
            faqEntryDictionary.Add("alertSet", ALERTSETID);

            alertSetDictionary.Add("title", TITLEID);
            alertSetDictionary.Add("alert", ALERTID);

            paraDictionary.Add("navigationLink", NAVIGATIONLINKID);
            paraDictionary.Add("shellExecuteLink", SHELLEXECUTELINKID);
            paraDictionary.Add("ui", UIID);
            paraDictionary.Add("embedObject", EMBEDOBJECTID);
            paraDictionary.Add("glossaryEntryLink", GLOSSARYENTRYLINKID);
            paraDictionary.Add("userInput", USERINPUTID);
            paraDictionary.Add("alretInline", ALERTINLINEID);
            paraDictionary.Add("newTerm", NEWTERMID);

            questionDictionary.Add("para", PARAID);
            questionDictionary.Add("list", LISTID);

            answerDictionary.Add("para", PARAID);
            answerDictionary.Add("list", LISTID);
            answerDictionary.Add("alertSet", ALERTSETID);
            answerDictionary.Add("procedure", PROCEDUREID);
            answerDictionary.Add("table", TABLEID);

            // A procedure's steps are numbered from the stepIndex reset that PROCEDUREID performs.
            procedureDictionary.Add("step", STEPID);
            procedureDictionary.Add("introduction", INTRODUCTIONID);
            procedureDictionary.Add("alertSet", ALERTSETID);
            procedureDictionary.Add("title", TITLEID);
            procedureDictionary.Add("content", CONTENTID);

            // sections accepts only section children, and section (below) accepts common block
            // content including nested procedures and tables.
            sectionsDictionary.Add("section", SECTIONID);

            sectionDictionary.Add("introduction", INTRODUCTIONID);
            sectionDictionary.Add("alertSet", ALERTSETID);
            sectionDictionary.Add("title", TITLEID);
            sectionDictionary.Add("para", PARAID);
            sectionDictionary.Add("table", TABLEID);
            sectionDictionary.Add("list", LISTID);
            sectionDictionary.Add("relatedLinks", RELATEDLINKSID);
            sectionDictionary.Add("procedure", PROCEDUREID);

            // A list may contain only listItem elements. Each listItem in turn allows nested
            // lists, tables and procedures.
            listDictionary.Add("listItem", LISTITEMID);

            listItemDictionary.Add("para", PARAID);
            listItemDictionary.Add("alertSet", ALERTSETID);
            listItemDictionary.Add("table", TABLEID);
            listItemDictionary.Add("procedure", PROCEDUREID);
            listItemDictionary.Add("list", LISTID);

            // Table rows may appear directly or inside tableHeader/tableFooter, and both paths
            // reach ROWID.
            tableDictionary.Add("row", ROWID);
            tableDictionary.Add("tableHeader", TABLEHEADERID);
            tableDictionary.Add("tableFooter", TABLEFOOTERID);
            tableDictionary.Add("summary", SUMMARYID);
            tableDictionary.Add("title", TITLEID);

            tableHeaderDictionary.Add("row", ROWID);
            
            tableFooterDictionary.Add("row", ROWID);

            // Each row cell type adds a grid column and advances currentTableColumn in addControl.
            rowDictionary.Add("entry", ENTRYID);
            rowDictionary.Add("headerEntry", HEADERENTRYID);
            rowDictionary.Add("footerEntry", FOOTERENTRYID);

            entryDictionary.Add("para", PARAID);
            entryDictionary.Add("alertSet", ALERTSETID);
            entryDictionary.Add("list", LISTID);
            entryDictionary.Add("table", TABLEID);
            entryDictionary.Add("procedure", PROCEDUREID);

            footerEntryDictionary.Add("para", PARAID);
            footerEntryDictionary.Add("alertSet", ALERTSETID);
            footerEntryDictionary.Add("list", LISTID);
            footerEntryDictionary.Add("table", TABLEID);
            footerEntryDictionary.Add("procedure", PROCEDUREID);
            
            headerEntryDictionary.Add("para", PARAID);
            headerEntryDictionary.Add("alertSet", ALERTSETID);
            headerEntryDictionary.Add("list", LISTID);
            headerEntryDictionary.Add("table", TABLEID);
            headerEntryDictionary.Add("procedure", PROCEDUREID);

            // A step may hold para, alertSet or list. The first para picks up the number STEPID
            // put in currentPara.
            stepDictionary.Add("para", PARAID);
            stepDictionary.Add("alertSet", ALERTSETID);
            stepDictionary.Add("list", LISTID);

            alertDictionary.Add("para", PARAID);
            alertDictionary.Add("procedure", PROCEDUREID);
            alertDictionary.Add("list", LISTID);
        }

        /// <summary>
        /// Builds the topic file path as &lt;base&gt;&lt;language&gt;\&lt;topicID&gt;.xml, loads
        /// it, and publishes it. For example, pathOverride C:\Docs, language folder L and topic T
        /// give C:\Docs\L\T.xml. The same result comes from C:\Docs\ because of the
        /// trailing-backslash check.
        /// </summary>
        private void setPath(string topicID, string pathOverride)
        {
            Application.Current.Properties["topicID"] = topicID;
            _topicID = topicID;
            string language = SFSettings.getAslLanguage();
            string appPath = SFSettings.getMainAppPath() + "Solutions\\" + language + "\\";
            // Only the empty string keeps the default base under the main application path's
            // Solutions folder.
            if (pathOverride != "")
            {
                if (!pathOverride.EndsWith("\\"))
                {
                    appPath = pathOverride + "\\" + language + "\\";
                }
                else
                {
                    appPath = pathOverride + language + "\\";
                }               
            }
            appPath = appPath + topicID + ".xml";

            // A missing topic sets the static FileFound flag to false and switches to the
            // no-content topic under the application's content\<language> folder. That fallback is
            // loaded without an existence check.
            if (File.Exists(appPath) == false)
            {
                csSettings.FileFound = false;
                appPath = SFSettings.getAppPath() + "\\content\\" + language + "\\DORDALIO_no_content.xml";
            }

            docToParse.Load(appPath);
            nm = new XmlNamespaceManager(docToParse.NameTable);
            // MAML elements are in a default namespace, so XPath queries must use this df prefix
            // to match them.
            nm.AddNamespace("df", "http://schemas.microsoft.com/maml/2004/10");
            // loadNewFile reads this property right after constructing a parser to get the new
            // parser's document.
            Application.Current.Properties["xmlDoc"] = docToParse;
        }

        /// <summary>
        /// Renders currentNode and its subtree. It returns false as soon as an element is not
        /// allowed under its parent. That false propagates up through every caller and ends the
        /// walk, and controls already added stay on screen. Call with parentIndex -1 and the
        /// document element to render a whole topic.
        /// </summary>
        public bool parseMAML(int parentIndex, MamlWindow window, XmlNode currentNode)
        {
            // A top-level call starts from an empty content panel and hides both expand/collapse
            // links. FAQENTRYID shows the expand link again if the topic has entries.
            if (parentIndex == -1)
            {
                window.MAMLContent.Children.Clear();
                window.lnkExpand.Visibility = Visibility.Collapsed;
                window.lnkCollapse.Visibility = Visibility.Collapsed;                
            }
            string nodeName = currentNode.Name;
            bool pass, go = true;
            int index;
            Dictionary<string, int> dictionary;

            // Sidebars are skipped at any depth with success, so they never fail a parse.
            if (nodeName == "sidebar")  //we're ignoring sidebars
            {
                return true;
            }

            // The root is matched against rootDictionary. Deeper text nodes are skipped because
            // inline text is read by parseInlines or from InnerText/InnerXml instead.
            if (parentIndex == -1)
            {
                dictionary = rootDictionary;
            }
            else if (nodeName == "#text")    //we're ignoring text
            {
                return true;
            }
            else
            {
                // A parent with no child dictionary (for example a title containing an element)
                // fails here.
                pass = dictionaryTable.TryGetValue(parentIndex, out dictionary);

                if (pass == false)
                {
                    return false;
                }
            }

            pass = dictionary.TryGetValue(nodeName, out index);

            if (pass == false)
            {
                return false;
            }
            // The control is added before the children are walked. Containers such as table, row,
            // list and faqEntry must set their cursor fields before the child elements use them.
            addControl(index, window, currentNode);
            // Set after addControl, so the faqEntry's own expander goes into the window and only
            // its descendants go into the expander.
            if (nodeName == "faqEntry")
            {
                inExpander = true;
            }            

            // Paragraphs and links are rendered in full by addControl (through parseInlines or the
            // link builders), so their children are not walked again.
            if (nodeName != "para" && nodeName != "navigationLink" && nodeName != "shellExecuteLink")
            {
                XmlNodeList nodes = currentNode.ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    go = parseMAML(index, window, node);
                    if (go == false)
                    {
                        return false;
                    }
                }
            }

            // Leaving the faqEntry sends later content back to the main window.
            if (nodeName == "faqEntry")
            {
                inExpander = false;
            }           
            return true;
        }

        /// <summary>
        /// Builds and places controls for one element, chosen by its ID. IDs with no case here
        /// (content, sections, section, alertSet, introduction, summary and others) add nothing
        /// themselves, but parseMAML still walks their children.
        /// </summary>
        public void addControl(int index, MamlWindow mw, XmlNode data)
        {
            switch (index)
            {
                // Where a paragraph goes depends on its parent element name. The branches are
                // tested in order, so a listItem or table paragraph inside a faqEntry goes to the
                // list or table grid and does not reach the inExpander branch.
                case PARAID:
                    if (currentPara == null)
                    {
                        currentPara = getParaControl();
                    }

                    // A question's paragraph becomes the header text of the expander that
                    // FAQENTRYID created. Inline markup is flattened to plain text.
                    if (data.ParentNode.Name == "question")
                    {
                        currentExpander.MAMLExpander.Header = trim(data.InnerText);
                    }
                    else if (data.ParentNode.Name == "answer")
                    {
                        // Each answer paragraph fills currentPara, is added to the expander's
                        // answer panel, and is replaced by a fresh control so the next paragraph
                        // does not append to it.
                        currentPara = parseInlines(currentPara, data);
                        currentExpander.MAMLAnswer.Children.Add(currentPara);
                        currentPara = getParaControl();
                    }
                    else if (data.ParentNode.Name == "entry")
                    {
                        // Table cell text goes into a fresh control placed at the row and column
                        // set by the latest ROWID and ENTRYID. Every paragraph in one entry lands
                        // in that same cell.
                        MAMLPara temp = getParaControl();
                        temp = parseInlines(temp, data);
                        StackPanel tableEntry = new StackPanel();
                        
                        tableEntry.Children.Add(temp);
                        tableEntry.Margin = new Thickness(10,0,0,0);
                        Grid.SetRow(tableEntry, currentTableRow);
                        Grid.SetColumn(tableEntry, currentTableColumn);
                        currentTable.MAMLGrid.Children.Add(tableEntry);
                    }
                    else if (data.ParentNode.Name == "headerEntry" || data.ParentNode.Name == "footerEntry") 
                    {
                        // Header and footer cells show their paragraph as bold title text plus an
                        // empty spacer paragraph. Inline links and images are reduced to their
                        // text.
                        MAMLPara entryTitle = getTitleControl(data.InnerText);
                        
                        StackPanel tableEntry = new StackPanel();
                        tableEntry.Children.Add(entryTitle);
                        tableEntry.Children.Add(getParaControl());
                        Grid.SetRow(tableEntry, currentTableRow);
                        Grid.SetColumn(tableEntry, currentTableColumn);
                        currentTable.MAMLGrid.Children.Add(tableEntry);


                    }
                    else if (data.ParentNode.Name == "listItem" && listItemNum != currentlistItem)
                    {
                        currentlistItem = listItemNum;
                        RowDefinition rowDefinition = new RowDefinition();
                        rowDefinition.Height = new GridLength(1, GridUnitType.Star);
                        currentList.MAMLGrid.RowDefinitions.Add(rowDefinition);
                        currentListRow++;

                        StackPanel listItemNumPara = new StackPanel();
                        Grid.SetRow(listItemNumPara, currentListRow);
                        Grid.SetColumn(listItemNumPara, 0);
                        listItemNumPara.Margin = new Thickness(0, 4, 0, 0);
                        if (orderedList == true)
                        {
                            // Ordered numbering uses the same stepIndex as procedure steps. LISTID
                            // resets it to 0 when the list is ordered.
                            stepIndex++;

                            currentPara = getParaControl();
                            currentPara.paraText.Inlines.Add(new Run(stepIndex + ". "));                                                       
                        }
                        else
                        {
                            currentPara = getParaControl();
                            currentPara.paraText.Inlines.Add(new Run("• "));
                        }
                        listItemNumPara.Children.Add(currentPara);

                        MAMLPara tempPara = parseInlines(getParaControl(), data);
                        tempPara.paraText.FontSize = 14;
                        StackPanel stepPara = new StackPanel();
                        stepPara.Margin = new Thickness(0, 5, 0, 0);
                        Grid.SetRow(stepPara, currentListRow);
                        Grid.SetColumn(stepPara, 1);
                        stepPara.Children.Add(tempPara);
                        currentList.MAMLGrid.Children.Add(listItemNumPara);
                        currentList.MAMLGrid.Children.Add(stepPara);
                        currentPara = getParaControl();                        

                    }
                    else if (data.ParentNode.Name == "listItem" && currentlistItem == listItemNum && currentlistItem != 0)
                    {
                        RowDefinition rowDefinition = new RowDefinition();
                        rowDefinition.Height = new GridLength(1, GridUnitType.Star);
                        currentList.MAMLGrid.RowDefinitions.Add(rowDefinition);
                        currentListRow++;

                        MAMLPara tempPara = parseInlines(getParaControl(), data);
                        tempPara.paraText.FontSize = 14;
                        StackPanel stepPara = new StackPanel();
                        stepPara.Margin = new Thickness(0, 5, 0, 0);
                        Grid.SetRow(stepPara, currentListRow);
                        Grid.SetColumn(stepPara, 1);
                        stepPara.Children.Add(tempPara);
                        currentList.MAMLGrid.Children.Add(stepPara);
                        currentPara = getParaControl();
                    }
                    else if (inExpander == true)
                    {
                        currentPara = parseInlines(currentPara, data);
                        currentExpander.MAMLAnswer.Children.Add(currentPara);
                        currentPara = getParaControl();
                    }
                    else
                    {
                        currentPara = parseInlines(currentPara, data);
                        mw.MAMLContent.Children.Add(currentPara);
                        currentPara = getParaControl();
                    }
                    break;
                case TITLEID:
                    // A title directly under the topic root sets the window's application name
                    // label. InnerXml is used, so any markup inside the title appears as literal
                    // text.
                    if (data.ParentNode.Name == "procedural" || data.ParentNode.Name == "faq" || data.ParentNode.Name == "tutorial")
                    {
                        mw.ucAppName.Content = trim(data.InnerXml);
                    }
                    else if (data.ParentNode.Name == "table")
                    {
                        // A table title gets its own Auto row and column, is centered, and spans
                        // 10 columns. The following ROWID sets the column back to -1 so that cells
                        // start again at column 0.
                        RowDefinition rowDefinition = new RowDefinition();
                        rowDefinition.Height = GridLength.Auto;
                        currentTable.MAMLGrid.RowDefinitions.Add(rowDefinition);
                        currentTableRow++;
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        columnDefinition.Width = GridLength.Auto;
                        currentTable.MAMLGrid.ColumnDefinitions.Add(columnDefinition);
                        currentTableColumn++;
                        StackPanel tableTitle = new StackPanel();
                        tableTitle.Children.Add(getTitleControl(trim(data.InnerXml)));
                        tableTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        Grid.SetColumn(tableTitle, currentTableColumn);
                        Grid.SetRow(tableTitle, currentTableRow);
                        Grid.SetColumnSpan(tableTitle, 10);
                        
                        currentTable.MAMLGrid.Children.Add(tableTitle);
                    }
                    else
                    {
                        // Other titles are skipped when empty after trimming. Otherwise they are
                        // shown as a bold title after a spacer paragraph, and outside an expander
                        // another spacer follows.
                        string title = trim(data.InnerXml);
                        if (title != null && title != "")
                        {
                            if (inExpander == true)
                            {
                                currentExpander.MAMLAnswer.Children.Add(getParaControl());
                                currentExpander.MAMLAnswer.Children.Add(getTitleControl(trim(data.InnerXml)));
                            }
                            else
                            {
                                mw.MAMLContent.Children.Add(getParaControl());
                                mw.MAMLContent.Children.Add(getTitleControl(trim(data.InnerXml)));
                                mw.MAMLContent.Children.Add(getParaControl());
                            }
                        }
                        
                    }
                    break;
                case PROCEDUREID:
                    // Each procedure numbers its steps from 1, because STEPID increments before
                    // displaying.
                    stepIndex = 0;
                    break;
                case FAQENTRYID:
                    // Every FAQ entry becomes its own expander added straight to the window. The
                    // expand link is shown once the topic has at least one entry.
                    currentExpander = getExpanderControl();
                    mw.lnkExpand.Visibility = Visibility.Visible;
                    mw.MAMLContent.Children.Add(currentExpander);
                    break;
                case LISTITEMID:
                    listItemNum++;
                    break;
                // Each list gets a fresh two-column grid: an Auto column for the marker and a star
                // column for the text. All list counters are reset, and a nested list replaces
                // currentList.
                case LISTID:
                    currentList = new MAMLTable();
                    currentListRow = -1;
                    currentlistItem = 0;
                    listItemNum = 0;
                    XmlNodeList listItems = data.SelectNodes("//df:listItem", nm);
                    ColumnDefinition lColumnDefinition = new ColumnDefinition();
                    lColumnDefinition.Width = GridLength.Auto;
                    currentList.MAMLGrid.ColumnDefinitions.Add(lColumnDefinition);

                    ColumnDefinition lColumnDefinition2 = new ColumnDefinition();
                    lColumnDefinition2.Width = new GridLength(1,GridUnitType.Star);
                    currentList.MAMLGrid.ColumnDefinitions.Add(lColumnDefinition2);

                    if (inExpander == true)
                    {
                        currentExpander.MAMLAnswer.Children.Add(currentList);
                    }
                    else
                    {
                        mw.MAMLContent.Children.Add(currentList);
                    }
                    // Only class="ordered" gives numbered markers. A missing or other class gives
                    // bullets.
                    if (data.Attributes["class"] != null && data.Attributes["class"].Value == "ordered")
                    {
                        orderedList = true;
                        stepIndex = 0;
                    }
                    else
                    {
                        orderedList = false;
                    }
                    
                    break;
                case FAQDIVID:
                    // An empty paragraph separates FAQ divisions.
                    mw.MAMLContent.Children.Add(getParaControl());
                    break;
                case STEPID:
                    // This control is not added here. The step's next paragraph reaches the PARAID
                    // fallback branch, is appended to it after "N. ", and is placed with the
                    // number in front.
                    stepIndex++;
                    currentPara = getParaControl();
                    currentPara.paraText.Inlines.Add(stepIndex + ". ");
                    break;
                case NAVIGATIONLINKID:
                    // A standalone link, such as one under relatedLinks, gets its own paragraph in
                    // the main window even inside a faqEntry.
                    Hyperlink currentLink = getNavigationLink(data);
                    currentPara = getParaControl();
                    currentPara.paraText.Inlines.Add(currentLink);
                    mw.MAMLContent.Children.Add(currentPara);
                    currentPara = getParaControl();
                    break;
                case SHELLEXECUTELINKID:
                    Hyperlink tempLink = getShellExecuteLink(data);
                    currentPara = getParaControl();
                    currentPara.paraText.Inlines.Add(tempLink);
                    mw.MAMLContent.Children.Add(currentPara);
                    currentPara = getParaControl();
                    break;
                case TABLEID:
                    // Each table gets a fresh grid with row and column set back to -1. It is
                    // placed in the expander or the window, and its rows and cells fill it as they
                    // are walked.
                    currentTable = new MAMLTable();
                    currentTableRow = -1;
                    currentTableColumn = -1;
                    if (inExpander == true)
                    {
                        currentExpander.MAMLAnswer.Children.Add(currentTable);
                    }
                    else
                    {                    
                        mw.MAMLContent.Children.Add(currentTable);
                    }
                    break;
                case ROWID:
                    // A new Auto-height row. The column is reset so that the row's first cell
                    // lands in column 0.
                    currentTableColumn = -1;
                    RowDefinition rColumnDefinition = new RowDefinition();
                    rColumnDefinition.Height = GridLength.Auto;
                    currentTable.MAMLGrid.RowDefinitions.Add(rColumnDefinition);
                    currentTableRow++;
                    break;
                case ENTRYID:
                    // Every cell adds a column definition even when earlier rows already added
                    // one, so two rows of two cells add four definitions. Cells use indexes from
                    // 0, and Auto columns with no content take no width.
                    ColumnDefinition eColumnDefinition = new ColumnDefinition();
                    eColumnDefinition.Width = GridLength.Auto;
                    currentTable.MAMLGrid.ColumnDefinitions.Add(eColumnDefinition);
                    currentTableColumn++;
                    break;
                case HEADERENTRYID:
                    ColumnDefinition hColumnDefinition = new ColumnDefinition();
                    hColumnDefinition.Width = GridLength.Auto;
                    currentTable.MAMLGrid.ColumnDefinitions.Add(hColumnDefinition);
                    currentTableColumn++;
                    break;
                case FOOTERENTRYID:
                    ColumnDefinition fColumnDefinition = new ColumnDefinition();
                    fColumnDefinition.Width = GridLength.Auto;
                    currentTable.MAMLGrid.ColumnDefinitions.Add(fColumnDefinition);
                    currentTableColumn++;
                    break;
            }
        }

        private MAMLPara getParaControl()
        {
            return new MAMLPara();
        }

        /// <summary>
        /// Appends the inline children of data to para and returns the same control. Text nodes are
        /// trimmed. ui, alertInline and newTerm become bold runs, links and images are built by the
        /// helpers, and any other element child is dropped.
        /// </summary>
        private MAMLPara parseInlines(MAMLPara para, XmlNode data)
        {
            var nl = data.ChildNodes;
            foreach (XmlNode inlineNode in nl)
            {
                csSettings SFSettings = new csSettings();
                if (inlineNode.Name == "#text")
                {
                    para.paraText.Inlines.Add(new Run(trim(inlineNode.InnerText)));
                }
                else if (inlineNode.Name == "ui")
                {
                    para.paraText.Inlines.Add(new Bold(new Run(trim(inlineNode.InnerText))));
                }
                else if (inlineNode.Name == "alertInline")
                {
                    para.paraText.Inlines.Add(new Bold(new Run(trim(inlineNode.InnerText))));
                }
                else if (inlineNode.Name == "navigationLink")
                {
                    para.paraText.Inlines.Add(getNavigationLink(inlineNode));
                }
                else if (inlineNode.Name == "shellExecuteLink")
                {
                    para.paraText.Inlines.Add(getShellExecuteLink(inlineNode));
                }
                else if (inlineNode.Name == "embedObject")
                {
                    para.paraText.Inlines.Add(getInlineImage(inlineNode));
                }
                else if (inlineNode.Name == "newTerm")
                {
                    para.paraText.Inlines.Add(new Bold(new Run(trim(inlineNode.InnerText))));
                }
            }
            return para;
        }

        /// <summary>
        /// Builds a link from a linkText child (an image when it holds embedObject, otherwise its
        /// text) and the href of the uri child. linkText and uri are required. The href must be an
        /// absolute URI, because new Uri(string) throws on relative ones.
        /// </summary>
        private Hyperlink getNavigationLink(XmlNode navLinkNode)
        {
            csSettings SFSettings = new csSettings();
            XmlNode linkTextNode = navLinkNode.SelectSingleNode("df:linkText", nm);
            Hyperlink newLink;
            XmlNode linkEmbedObject = linkTextNode.SelectSingleNode("df:embedObject", nm);
            if (linkEmbedObject != null)
            {
                InlineUIContainer linkContainer = getInlineImage(linkEmbedObject);
                newLink = new Hyperlink(linkContainer);

                // Image links drop the underline that the hyperlink would otherwise draw under the
                // picture.
                newLink.TextDecorations = null;
            }
            else
            {
                newLink = new Hyperlink(new Run(trim(linkTextNode.InnerText)));
            }
            XmlNode uriNode = navLinkNode.SelectSingleNode("df:uri", nm);
            string linkUri = uriNode.Attributes["href"].Value;
            newLink.NavigateUri = new Uri(linkUri);
            newLink.Style = (Style)Application.Current.FindResource("bodyLink");
            // Every link, whatever its kind, is handled by link_RequestNavigate, which decides
            // what to do from the URI text.
            newLink.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(link_RequestNavigate);
            return newLink;
        }

        /// <summary>
        /// Like getNavigationLink, but the target is the command child's text and may be relative.
        /// link_RequestNavigate then treats it as a program to start, or as a nav: or mshelp:
        /// target.
        /// </summary>
        private Hyperlink getShellExecuteLink(XmlNode linkNode)
        {
            XmlNode linkTextNode = linkNode.SelectSingleNode("df:linkText", nm);
            Hyperlink newLink;
            XmlNode linkEmbedObject = linkTextNode.SelectSingleNode("df:embedObject", nm);
            if (linkEmbedObject != null)
            {
                InlineUIContainer linkContainer = getInlineImage(linkEmbedObject);
                newLink = new Hyperlink(linkContainer);
                newLink.TextDecorations = null;
            }
            else
            {
                newLink = new Hyperlink(new Run(trim(linkTextNode.InnerText)));
            }
            
            newLink.Style = (Style)Application.Current.FindResource("bodyLink");
            XmlNode commandNode = linkNode.SelectSingleNode("df:command", nm);
            string linkCommand = commandNode.InnerText;
            newLink.NavigateUri = new Uri(linkCommand, UriKind.RelativeOrAbsolute);
            newLink.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(link_RequestNavigate);
            return newLink;
        }

        /// <summary>
        /// Resolves objectUri's href through getImagePath and shows the bitmap inline at the width
        /// the bitmap reports. The resolved path must form an absolute URI.
        /// </summary>
        private InlineUIContainer getInlineImage(XmlNode objectNode)
        {
            XmlNode objectUriNode = objectNode.SelectSingleNode("df:objectUri", nm);
            string imagePath = SFSettings.getImagePath(objectUriNode.Attributes["href"].Value);
            Image newImage = new Image();
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(imagePath);
            bmp.EndInit();
            newImage.Width = bmp.Width;
            newImage.Source = bmp;
            return new InlineUIContainer(newImage);
        }

        /// <summary>
        /// Removes only carriage returns, line feeds and tabs. Spaces stay, so "Line\r\n\tTwo"
        /// becomes "LineTwo" and "a\n  b" becomes "a  b".
        /// </summary>
        private string trim(string text)
        {
            string newText = text.Replace("\r", "");
            newText = newText.Replace("\n", "");
            newText = newText.Replace("\t", "");
            return newText;
        }

        private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            csSettings settings = new csSettings();
            // An encoded %25 is turned back into % so that %NAME% environment references can be
            // expanded before the prefix is checked. Prefix matching ignores case.
            string newUri = parseEnvVariables(e.Uri.ToString().Replace("%25", "%"));
            
            //if it starts with mshelp, use the helpviewer
            if (newUri.ToLower().StartsWith("mshelp://"))
            {
                // mshelp: targets open in the help pane viewer.
                HxHelpPaneClass help = new HxHelpPaneClass();
                help.DisplayTask(newUri);
            }
            else if (newUri.ToLower().StartsWith("http://"))
            {
                Process.Start("\"" + newUri + "\"");
            }
            //if it starts with nav, then we need to reload the window
            else if (newUri.ToLower().StartsWith("nav:"))
            {
                // The expected form is nav:<folder> <topicID>, with the folder relative to the
                // main app path. For example, nav:Guides Setup calls loadNewFile("Setup",
                // mainAppPath + "Guides\\"), and setPath then adds the language folder and .xml.
                // Text with no space makes pages[1] throw.
                string programPath = settings.getMainAppPath();                
                string navText = newUri.Substring(4);
                string[] pages = navText.Split(' ');
                string xmlTitle = pages[1];
                string sPath = (pages[0].EndsWith("\\") == true) ? pages[0] : pages[0] + "\\";
                loadNewFile(xmlTitle, programPath + sPath);
            }
            else  //any other url type, we'll open up in a new process
            {
                //split up the arguments, if they exist
                string[] arry = newUri.Split(' ');
                // The first space-separated token is the program. It is prefixed with the
                // Solutions folder only when that file exists there, otherwise it is used as
                // given. The remaining tokens become the arguments, so "tool.exe /a /b" starts
                // tool.exe with " /a /b".
                string urlPath = settings.getMainAppPath() + "Solutions\\";
                if (!File.Exists(urlPath + arry[0]))
                {
                    urlPath = "";
                }
                string args = "";
                if (arry.Length > 1)  //we have arguments
                {                                    
                    for (int x = 1; x < arry.Length; x++)
                    {
                        args = args + " " + arry[x];
                    }
                    Process.Start("\"" + urlPath + arry[0] + "\"", args);
                }
                else
                {
                    Process.Start("\"" + urlPath + arry[0] + "\"");
                }
            }                       
        }

        /// <summary>
        /// Expands %NAME% references by comparing each environment variable name without regard to
        /// case. Only the first occurrence of each name is replaced, so for example "%TEMP%\x"
        /// becomes the TEMP value followed by "\x".
        /// </summary>
        private string parseEnvVariables(string text)
        {
            System.Collections.IDictionary variables = Environment.GetEnvironmentVariables();

            foreach(string key in variables.Keys)
            {
                if (text.ToLower().Contains("%" + key.ToLower() + "%"))
                {
                    int index = text.ToLower().IndexOf("%" + key.ToLower() + "%");
                    text = text.Substring(0, index) + variables[key] + text.Substring(index + key.Length + 2);
                }
            }
            return text;
        }

        /// <summary>
        /// Shows another topic in the same main window. It saves this parser's document from the
        /// application properties before the new parser's setPath overwrites them, renders the new
        /// document, shows the back button, and records this parser in contentList.
        /// </summary>
        private void loadNewFile(string topicID, string path)
        { 
            xmlDoc = (XmlDocument)Application.Current.Properties["xmlDoc"];
            MamlParser newMam = new MamlParser(topicID, path);
            MamlWindow mw = (MamlWindow)Application.Current.Properties["mainWindow"];
            // Reads the document back from the application properties, where the new parser's
            // setPath has just stored its own document.
            newMam.parseMAML(-1, mw, ((XmlDocument)Application.Current.Properties["xmlDoc"]).DocumentElement);
            mw.btnBack.Visibility = Visibility.Visible;
            contentList.Add(this);
        }

        /// <summary>
        /// Bold 18-point wrapping text, used for section, table and cell titles. The text is
        /// trimmed again here.
        /// </summary>
        private MAMLPara getTitleControl(string text)
        {
            MAMLPara titleControl = new MAMLPara();
            titleControl.paraText.Inlines.Add(new Bold(new Run(trim(text))));
            titleControl.paraText.FontSize = 18;
            titleControl.paraText.TextWrapping = TextWrapping.Wrap;
            return titleControl;
        }

        private MAMLAccordion getExpanderControl()
        {
            return new MAMLAccordion();
        }
    }
}
