/*
 * Data contracts for the forums service, read and written by the WCF DataContractSerializer. Every
 * class declares the same contract namespace, which must match the one the service sends so that
 * members bind by name. Message extends BriefMessage, and the KnownType on BriefMessage lets a
 * Message arrive wherever a BriefMessage is declared, such as in BriefMessagesContainer.Results.
 */
using System;
using System.Runtime.Serialization;

namespace zalnoRa.msforums.ForumsServiceReference
{
    // Data contracts of the forums service, with the members that the callers use.

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public class ForumNewsGroupsContainer
    {
        /// <summary>
        /// The number of records in Results (this page), not the brand's total.
        /// </summary>
        [DataMember] public int TotalRecords;
        /// <summary>
        /// The serializer does not run field initializers, so a reply that omits Results leaves
        /// this null, not the empty array.
        /// </summary>
        [DataMember] public ForumNewsGroup[] Results = new ForumNewsGroup[0];
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public class ForumNewsGroup
    {
        [DataMember] public Guid ForumId;
        [DataMember] public string Language = "";
        [DataMember] public string UniqueName = "";
        [DataMember] public string Description = "";
        [DataMember] public int MaxNNTPMessageIndex;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public class BriefMessagesContainer
    {
        [DataMember] public int TotalRecords;
        [DataMember] public BriefMessage[] Results = new BriefMessage[0];
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public class User
    {
        [DataMember] public string DisplayName = "";
        [DataMember] public bool IsMvp;
        [DataMember] public bool IsMsft;
        [DataMember] public int Stars;
        [DataMember] public int PostsCount;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    [KnownType(typeof(Message))]
    public class BriefMessage
    {
        [DataMember] public Guid Id;
        /// <summary>
        /// The id of the thread's first message.
        /// </summary>
        [DataMember] public Guid DiscussionId;
        /// <summary>
        /// Null for the first message of a thread.
        /// </summary>
        [DataMember] public Guid? ParentId;
        [DataMember] public string Subject = "";
        /// <summary>
        /// Null when the body was not asked for.
        /// </summary>
        [DataMember] public string Body;
        [DataMember] public string ContentType = "";
        /// <summary>
        /// This new User exists only on objects built in code; a deserialized message whose reply
        /// has no CreatedBy holds null here.
        /// </summary>
        [DataMember] public User CreatedBy = new User();
        [DataMember] public DateTime CreatedOn;
        [DataMember] public int NntpMessageIndex;
        [DataMember] public int TotalReplies;
        [DataMember] public bool IsAbusive;
        [DataMember] public bool IsAnswer;
        [DataMember] public bool IsProposedAnswer;
    }

    /// <summary>
    /// Adds no members; its inherited members serialize as the base type's do, so a Message reads
    /// as a BriefMessage with a different type name.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public class Message : BriefMessage
    {
    }

    /// <summary>
    /// With no members, a reply of this type still deserializes, but every element it carries is
    /// ignored.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public class Forum
    {
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Com.Forums.Model")]
    public class ForumsContainer
    {
    }
}
