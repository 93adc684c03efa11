namespace zalnoRa.msforums.ForumsServiceReference {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="HistoryItemType", Namespace="http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public enum HistoryItemType : int {
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Edit = 0,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Delete = 1,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Abusive = 2,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Vote = 3,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ChangeType = 4,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Split = 5,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Merge = 6,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Move = 7,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Assigned = 8,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProposeAnswer = 9,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnProposeAnswer = 10,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MarkAnswer = 11,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnmarkAnswer = 12,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undelete = 13,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Escalated = 14,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeEscalated = 15,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveAbusive = 16,
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveVote = 17,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://forums.microsoft.com/service/", ConfigurationName="ForumsServiceReference.IForumsService")]
    public interface IForumsService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetForumMessagesBriefForNNTP", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetForumMessagesBriefForNNTPResponse")]
        zalnoRa.msforums.ForumsServiceReference.BriefMessagesContainer GetForumMessagesBriefForNNTP(System.Guid forumId, int nntpMessageStartIndex, int nntpMessageEndIndex, bool loadBody);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/CreateQuestionThread", ReplyAction="http://forums.microsoft.com/service/IForumsService/CreateQuestionThreadResponse")]
        System.Guid CreateQuestionThread(System.Guid forumId, string title, string body);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/CreateReply", ReplyAction="http://forums.microsoft.com/service/IForumsService/CreateReplyResponse")]
        System.Guid CreateReply(System.Guid forumId, System.Guid threadId, System.Guid postId, string body);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetActiveBrands", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetActiveBrandsResponse")]
        string[] GetActiveBrands();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetActiveLocales", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetActiveLocalesResponse")]
        string[] GetActiveLocales();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetAllForumsByBrand", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetAllForumsByBrandResponse")]
        zalnoRa.msforums.ForumsServiceReference.ForumsContainer GetAllForumsByBrand(string brandName, int pageIndex, int pageSize);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetAllForumNewsGroupsByBrand", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetAllForumNewsGroupsByBrandResponse")]
        zalnoRa.msforums.ForumsServiceReference.ForumNewsGroupsContainer GetAllForumNewsGroupsByBrand(string brandName, int pageIndex, int pageSize);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetAllNewForumNewsGroupsByBrand", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetAllNewForumNewsGroupsByBrandRes" +
            "ponse")]
        zalnoRa.msforums.ForumsServiceReference.ForumNewsGroupsContainer GetAllNewForumNewsGroupsByBrand(string brandName, int pageIndex, int pageSize, System.DateTime createdSince);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetForum", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetForumResponse")]
        zalnoRa.msforums.ForumsServiceReference.Forum GetForum(System.Guid id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetForumNewsGroup", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetForumNewsGroupResponse")]
        zalnoRa.msforums.ForumsServiceReference.ForumNewsGroup GetForumNewsGroup(System.Guid id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetForumNewsGroupByName", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetForumNewsGroupByNameResponse")]
        zalnoRa.msforums.ForumsServiceReference.ForumNewsGroup GetForumNewsGroupByName(string discussionGroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetStartingMessageIndexForNNTP", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetStartingMessageIndexForNNTPResp" +
            "onse")]
        int GetStartingMessageIndexForNNTP(System.Guid forumId, System.DateTime startingDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetMessage", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetMessageResponse")]
        zalnoRa.msforums.ForumsServiceReference.Message GetMessage(System.Guid forumId, System.Guid messageId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/Ping", ReplyAction="http://forums.microsoft.com/service/IForumsService/PingResponse")]
        bool Ping();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/PingMonitoredService", ReplyAction="http://forums.microsoft.com/service/IForumsService/PingMonitoredServiceResponse")]
        zalnoRa.msforums.ForumsServiceReference.MonitoredServicesResponse PingMonitoredService(int pingLevel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetMaxReturnPageSize", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetMaxReturnPageSizeResponse")]
        int GetMaxReturnPageSize();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://forums.microsoft.com/service/IForumsService/GetForumMessagesBrief", ReplyAction="http://forums.microsoft.com/service/IForumsService/GetForumMessagesBriefResponse")]
        zalnoRa.msforums.ForumsServiceReference.BriefMessagesContainer GetForumMessagesBrief(System.Guid forumId, int pageIndex, int pageSize, bool loadBody);
    }
}
