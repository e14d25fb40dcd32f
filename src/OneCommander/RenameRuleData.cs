/*
 * Holds one rename rule for a bound editor and raises PropertyChanged whenever a notifying
 * property really changes value. Choosing a type through SelectedRuleTypeIndex resets the rule to
 * active and enabled, except that index 1 without the Premium setting shows a message and disables
 * the rule. Reading RuleType maps the index to RuleTypeEnum and, as a side effect, loads that
 * type's help text into TagCloud. IgnoreCase and FileRule are stored without notification.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace OneCommander
{
    public class RenameRuleData : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChanged;
        private string pattern;
        private string replacement;
        private string expression;
        private bool isActive;
        private bool isEnabled;

        private int typeIndex;

        private string tagCloud;

        private bool fileRule;

        public RenameRuleData(bool filerule, int typeIndex, string PrepopulatedExpression = "~")
        {
            pattern = string.Empty;
            replacement = string.Empty;
            expression = string.Empty;
            isEnabled = true;
            tagCloud = "";
            
            fileRule = filerule;
            // A file rule starts from PrepopulatedExpression, which is "~" unless one is given;
            // any other rule starts from the capture-all regex (.*).
            if (fileRule)
            {
                Expression = PrepopulatedExpression;
            }
            else
            {
                Expression = "(.*)";
            }

            // No handler can be attached yet inside the constructor, so the IsActive event raised
            // here reaches nobody.
            IsActive = true;

            IgnoreCase = false;

            // The parameter typeIndex hides the field, which is still 0 here. Passing 0 makes the
            // setter skip its reset and events. Passing 1 without Premium shows the message box
            // during construction and leaves the new rule inactive and disabled.
            SelectedRuleTypeIndex = typeIndex;
        }

        /// <summary>
        /// FileRule is set without notification, and changing it later does not reset Expression.
        /// </summary>
        public bool FileRule
        {
            get { return fileRule; }
            set { fileRule = value; }
        }

        /// <summary>
        /// Handlers are kept in the private delegate through Delegate.Combine and Delegate.Remove;
        /// removing a handler that was never added leaves the list unchanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
            remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
        }

        /// <summary>
        /// Does nothing when no handler is attached, so the setters may call it at any time,
        /// including from the constructor.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if(propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Pattern
        {
            get { return pattern; }
            set
            {
                // Setters compare before storing, so assigning the current value raises no event;
                // the string comparison is ordinal and case-sensitive.
                if (pattern != value)
                {
                    pattern = value;
                    OnPropertyChanged("Pattern");
                }
            }
        }

        public string Replacement
        {
            get { return replacement; }
            set
            {
                if (replacement != value)
                {
                    replacement = value;
                    OnPropertyChanged("Replacement");
                }
            }
        }

        public string Expression
        {
            get { return expression; }
            set
            {
                if (expression != value)
                {
                    expression = value;
                    OnPropertyChanged("Expression");
                }
            }
        }
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }
        
        public bool IsEnabled
        {

            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        private bool ignorecase;
        /// <summary>
        /// Unlike the other settings, changing IgnoreCase raises no PropertyChanged, so bound views
        /// do not see updates made in code.
        /// </summary>
        public bool IgnoreCase
        {
            get { return ignorecase; }
            set { ignorecase = value; }
        }

        /// <summary>
        /// The getter writes TagCloud before returning, so each read can raise a TagCloud change.
        /// For example, index 3 sets the camera tag list and returns Image. A negative index or one
        /// above 5 returns Simple and leaves TagCloud as it was.
        /// </summary>
        public RuleTypeEnum RuleType
        {
            get
            {
                switch (typeIndex)
                {
                    case 0:
                        TagCloud = "ToUpper: UPPERCASED TEXT\r\nToLower: lowercased text\r\nNewLine: Awesome text\r\nEndRule: .\r\n";
                        return RuleTypeEnum.Simple;
                    case 1:
                        TagCloud = "(.*): Anything\r\n([0-9]*): any number\r\n\\1: Variable inside the () brackets\r\nDividing multiple variables with dividers(like when renaming multiple spaces to _)\r\n*rename*.* -> new*new.*\r\nFor the part of the filename to replace write it inside () brackets and refer to it with \\#, # being the number of the () bracket starting from 1\r\n";
                        return RuleTypeEnum.RegEx;
                    case 2:
                        TagCloud = "{Artists:Name}: song artist\r\n{Title:Name}: song name\r\n{Trackorder:Name}: tracknumber\r\n{ExtendedAlbumArtists:Name}: album artist\r\n{Year:Name}: year of recording\r\n{Genres:Name}: song genre\r\n(More detailed guide in help)\r\n";
                        return RuleTypeEnum.MP3;
                    case 3:
                        TagCloud = "{Make}: camera make\r\n{Model}: camera model\r\n{Date:yyyyMMdd_HHmmss}: date picture was taken\r\n{GPSLatitudeStatus}: latitude GPS\r\n{GPSLongitudeStatus}: longitude GPS\r\n(More detailed guide in help)\r\n";
                        return RuleTypeEnum.Image;
                    case 4:
                        TagCloud = "Videos (Must download and install additional software first from the link in the settings)\r\n{VideoCodec}: Video codec\r\n{Duration}: Movie length in format HHmmss\r\n{DateCreated}: Creation date with format TODO\r\n{Comment}: Movie comment\r\n";
                        return RuleTypeEnum.Video;
                    case 5:
                        TagCloud = "Documents (Must download and install additional software first from the link in the settings)\r\n{BlackWhiteDocument}: Converts a document to black and white\r\n{FileName}: Uses the first 20 characters of the document to construct a file name\r\n\r\n";
                        return RuleTypeEnum.Document;
                    default:
                        return RuleTypeEnum.Simple;
                }
            }
        }

        public int SelectedRuleTypeIndex
        {
            get { return typeIndex; }
            set
            {
                // IsActive and IsEnabled are reset to true on every change of type, so a rule
                // disabled at index 1 comes back on when another type is chosen. Their events fire
                // before the index events.
                if (typeIndex != value)
                {
                    IsActive = true;
                    IsEnabled = true;
                    // Index 1 is the RegEx type. Without Premium the index is still stored, but
                    // the rule stays inactive and disabled.
                    if (value == 1 && (!OneCommander.Properties.Settings.Default.Premium))
                    {
                        System.Windows.MessageBox.Show("Get OneCommander Premium to unlock this feature");
                        IsActive = false;
                        IsEnabled = false;
                    }
                    typeIndex = value;
                    OnPropertyChanged("SelectedRuleTypeIndex");
                    // Raising RuleType lets a bound view re-read it, and that read is what
                    // refreshes TagCloud for the new type.
                    OnPropertyChanged("RuleType");
                }
            }
        }
        public string TagCloud
        {
            get { return tagCloud; }
            set
            {
                if (tagCloud != value)
                {
                    tagCloud = value;
                    OnPropertyChanged("TagCloud");
                }
            }
        }
    }

    /// <summary>
    /// The rule kinds in the order of SelectedRuleTypeIndex. Simple is the default rule, which
    /// fills in the name placeholders.
    /// </summary>
    public enum RuleTypeEnum { Simple, RegEx, MP3, Image, Video, Document }
}
