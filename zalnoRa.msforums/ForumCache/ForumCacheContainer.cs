/*
 * Regroups the shared forum catalog in MailServerAPI.Forums into a sorted map and counts the
 * forums in it. Each forum is keyed by its brand, its language or both joined as brand.language,
 * and each key holds that group's forums sorted by name. The constructor builds the map at once,
 * so the result is a snapshot. Later catalog changes need a new container.
 */
using System.Collections.Generic;

namespace zalnoRa.msforums.ForumCache
{
    public class ForumCacheContainer
    {
        public int Total = 0;
        public SortedDictionary<string, SortedList<string, MailServerAPI.TConfDesc>> Items = new SortedDictionary<string, SortedList<string, MailServerAPI.TConfDesc>>();

        public ForumCacheContainer(ForumSortKind sortHow = ForumSortKind.Brand)
        {
            CreateMap(sortHow);
        }
        private void CreateMap(ForumSortKind sortHow)
        {
            // reorg Forums collection into Dictionary of arrays
            foreach (KeyValuePair<string, MailServerAPI.TConfDesc> item in MailServerAPI.Forums)
            {
                // Brand is the default key and the switch replaces it for the other two kinds;
                // brand atomic with language home gives key atomic.home under BrandLanguage.
                string name = item.Value.Brand;
                switch (sortHow)
                {
                    case ForumSortKind.Language: name = item.Value.Language; break;
                    case ForumSortKind.BrandLanguage: name = item.Value.Brand + '.' + item.Value.Language; break;
                }
                if (!Items.ContainsKey(name))
                    Items[name] = new SortedList<string, MailServerAPI.TConfDesc>();

                // SortedList.Add throws ArgumentException if two forums in one group share a Name.
                Items[name].Add(item.Value.Name, item.Value);
            }
            Total = 0;
            foreach (var conf in Items)
            {
                Total += conf.Value.Count;
            }
        }

        public static ForumCacheContainer GetSortedForumMap(ForumSortKind sortHow = ForumSortKind.Brand)
        {
            return new ForumCacheContainer(sortHow);
        }
    }
 
    
}
