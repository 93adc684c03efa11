/*
 * Declares ForumSortKind, a three-value enum: Brand, Language and the combined BrandLanguage.
 */
using System.Collections.Concurrent;
 
using System.Runtime;
using System.Runtime.CompilerServices;
 
using zalnoRa.msforums.ForumsServiceReference;

namespace zalnoRa.msforums.ForumCache
{
    /// <summary>
    /// No explicit values are given, so Brand is 0, Language is 1 and BrandLanguage is 2.
    /// </summary>
    public enum ForumSortKind { Brand, Language, BrandLanguage }

 
}
