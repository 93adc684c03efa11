using System;

namespace zalnoRa.msforums.ForumsServiceReference
{
    [System.Runtime.Serialization.DataContractAttribute(Name = "MonitoredServicesResponse", Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.MSCOM.Monitoring")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class MonitoredServicesResponse : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private string ConfigFileEnvironmentNameField;

        private int ConfigFileExpirationModuloInMinutesField;

        private System.DateTime ConfigFileLastModifiedTimeField;

        private System.DateTime ConfigFileNextExpirationTimeField;

        private string ConfigFilePathField;

        private string ConfigFileProjectNameField;

        private string ConfigFileVersionField;

        private string CustomInfoField;

        private string DatabaseInfoField;

        private bool IsHttpsField;

        private string RequestContentTypeField;

        private string ServicesMachineField;

        private string ServicesNameField;

        private System.DateTime ServicesTimeField;

        private bool SuccessFlagField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ConfigFileEnvironmentName
        {
            get
            {
                return this.ConfigFileEnvironmentNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ConfigFileEnvironmentNameField, value) != true))
                {
                    this.ConfigFileEnvironmentNameField = value;
                    this.RaisePropertyChanged("ConfigFileEnvironmentName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int ConfigFileExpirationModuloInMinutes
        {
            get
            {
                return this.ConfigFileExpirationModuloInMinutesField;
            }
            set
            {
                if ((this.ConfigFileExpirationModuloInMinutesField.Equals(value) != true))
                {
                    this.ConfigFileExpirationModuloInMinutesField = value;
                    this.RaisePropertyChanged("ConfigFileExpirationModuloInMinutes");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public System.DateTime ConfigFileLastModifiedTime
        {
            get
            {
                return this.ConfigFileLastModifiedTimeField;
            }
            set
            {
                if ((this.ConfigFileLastModifiedTimeField.Equals(value) != true))
                {
                    this.ConfigFileLastModifiedTimeField = value;
                    this.RaisePropertyChanged("ConfigFileLastModifiedTime");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public System.DateTime ConfigFileNextExpirationTime
        {
            get
            {
                return this.ConfigFileNextExpirationTimeField;
            }
            set
            {
                if ((this.ConfigFileNextExpirationTimeField.Equals(value) != true))
                {
                    this.ConfigFileNextExpirationTimeField = value;
                    this.RaisePropertyChanged("ConfigFileNextExpirationTime");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ConfigFilePath
        {
            get
            {
                return this.ConfigFilePathField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ConfigFilePathField, value) != true))
                {
                    this.ConfigFilePathField = value;
                    this.RaisePropertyChanged("ConfigFilePath");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ConfigFileProjectName
        {
            get
            {
                return this.ConfigFileProjectNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ConfigFileProjectNameField, value) != true))
                {
                    this.ConfigFileProjectNameField = value;
                    this.RaisePropertyChanged("ConfigFileProjectName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ConfigFileVersion
        {
            get
            {
                return this.ConfigFileVersionField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ConfigFileVersionField, value) != true))
                {
                    this.ConfigFileVersionField = value;
                    this.RaisePropertyChanged("ConfigFileVersion");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string CustomInfo
        {
            get
            {
                return this.CustomInfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.CustomInfoField, value) != true))
                {
                    this.CustomInfoField = value;
                    this.RaisePropertyChanged("CustomInfo");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string DatabaseInfo
        {
            get
            {
                return this.DatabaseInfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DatabaseInfoField, value) != true))
                {
                    this.DatabaseInfoField = value;
                    this.RaisePropertyChanged("DatabaseInfo");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public bool IsHttps
        {
            get
            {
                return this.IsHttpsField;
            }
            set
            {
                if ((this.IsHttpsField.Equals(value) != true))
                {
                    this.IsHttpsField = value;
                    this.RaisePropertyChanged("IsHttps");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string RequestContentType
        {
            get
            {
                return this.RequestContentTypeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.RequestContentTypeField, value) != true))
                {
                    this.RequestContentTypeField = value;
                    this.RaisePropertyChanged("RequestContentType");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ServicesMachine
        {
            get
            {
                return this.ServicesMachineField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ServicesMachineField, value) != true))
                {
                    this.ServicesMachineField = value;
                    this.RaisePropertyChanged("ServicesMachine");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ServicesName
        {
            get
            {
                return this.ServicesNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ServicesNameField, value) != true))
                {
                    this.ServicesNameField = value;
                    this.RaisePropertyChanged("ServicesName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public System.DateTime ServicesTime
        {
            get
            {
                return this.ServicesTimeField;
            }
            set
            {
                if ((this.ServicesTimeField.Equals(value) != true))
                {
                    this.ServicesTimeField = value;
                    this.RaisePropertyChanged("ServicesTime");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public bool SuccessFlag
        {
            get
            {
                return this.SuccessFlagField;
            }
            set
            {
                if ((this.SuccessFlagField.Equals(value) != true))
                {
                    this.SuccessFlagField = value;
                    this.RaisePropertyChanged("SuccessFlag");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "DiscussionGroupType", Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public enum DiscussionGroupType : int
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forum = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ModeratorForum = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrivateForum = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ModeratorPostingForum = 6,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ForumsServiceClient : System.ServiceModel.ClientBase<IForumsService>, IForumsService
    {

        public ForumsServiceClient()
        {
        }

        public ForumsServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public ForumsServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public ForumsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public ForumsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public BriefMessagesContainer GetForumMessagesBriefForNNTP(System.Guid forumId, int nntpMessageStartIndex, int nntpMessageEndIndex, bool loadBody)
        {
            return base.Channel.GetForumMessagesBriefForNNTP(forumId, nntpMessageStartIndex, nntpMessageEndIndex, loadBody);
        }

        public System.Guid CreateQuestionThread(System.Guid forumId, string title, string body)
        {
            return base.Channel.CreateQuestionThread(forumId, title, body);
        }

        public System.Guid CreateReply(System.Guid forumId, System.Guid threadId, System.Guid postId, string body)
        {
            return base.Channel.CreateReply(forumId, threadId, postId, body);
        }

        public string[] GetActiveBrands()
        {
            return base.Channel.GetActiveBrands();
        }

        public string[] GetActiveLocales()
        {
            return base.Channel.GetActiveLocales();
        }

        public ForumsContainer GetAllForumsByBrand(string brandName, int pageIndex, int pageSize)
        {
            return base.Channel.GetAllForumsByBrand(brandName, pageIndex, pageSize);
        }

        public ForumNewsGroupsContainer GetAllForumNewsGroupsByBrand(string brandName, int pageIndex, int pageSize)
        {
            return base.Channel.GetAllForumNewsGroupsByBrand(brandName, pageIndex, pageSize);
        }

        public ForumNewsGroupsContainer GetAllNewForumNewsGroupsByBrand(string brandName, int pageIndex, int pageSize, System.DateTime createdSince)
        {
            return base.Channel.GetAllNewForumNewsGroupsByBrand(brandName, pageIndex, pageSize, createdSince);
        }

        public Forum GetForum(System.Guid id)
        {
            return base.Channel.GetForum(id);
        }

        public ForumNewsGroup GetForumNewsGroup(System.Guid id)
        {
            return base.Channel.GetForumNewsGroup(id);
        }

        public ForumNewsGroup GetForumNewsGroupByName(string discussionGroupName)
        {
            return base.Channel.GetForumNewsGroupByName(discussionGroupName);
        }

        public int GetStartingMessageIndexForNNTP(System.Guid forumId, System.DateTime startingDate)
        {
            return base.Channel.GetStartingMessageIndexForNNTP(forumId, startingDate);
        }

        public Message GetMessage(System.Guid forumId, System.Guid messageId)
        {
            return base.Channel.GetMessage(forumId, messageId);
        }

        public bool Ping()
        {
            return base.Channel.Ping();
        }

        public MonitoredServicesResponse PingMonitoredService(int pingLevel)
        {
            return base.Channel.PingMonitoredService(pingLevel);
        }

        public int GetMaxReturnPageSize()
        {
            return base.Channel.GetMaxReturnPageSize();
        }

        public BriefMessagesContainer GetForumMessagesBrief(System.Guid forumId, int pageIndex, int pageSize, bool loadBody)
        {
            return base.Channel.GetForumMessagesBrief(forumId, pageIndex, pageSize, loadBody);
        }
    }
}
