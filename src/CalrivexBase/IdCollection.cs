/*
 * A CollectionBase list of ICalrivexId items that can be found by Id. Every Id comparison applies
 * StringHelper.UAndT to both sides and takes the first match. Add accepts duplicate Ids.
 */
using System.Collections;
using EldaRo.ToolCommon.StringModel;

namespace EldaRo.CalrivexBase
{
    public class IdCollection : CollectionBase
    {
        public int Add(ICalrivexId poObject)
        {
            return InnerList.Add(poObject);
        }

        public bool Contains(ICalrivexId poObject)
        {
            return IndexOf(poObject) >= 0;
        }

        public bool Contains(string pcId)
        {
            return IndexOf(pcId) >= 0;
        }

        public int IndexOf(ICalrivexId poObject)
        {
            return IndexOf(poObject.Id);
        }

        /// <summary>
        /// Linear scan that returns -1 when no Id matches.
        /// </summary>
        public int IndexOf(string pcId)
        {
            pcId = StringHelper.UAndT(pcId);
            for (var i = 0; i < InnerList.Count; i++)
                if (StringHelper.UAndT(((ICalrivexId) InnerList[i]).Id) == pcId)
                    return i;
            return -1;
        }

        public void Remove(ICalrivexId poObject)
        {
            // Removes by object equality through ArrayList.Remove, not by Id as Remove(string)
            // does.
            InnerList.Remove(poObject);
        }

        public void Remove(string pcId)
        {
            var i = IndexOf(pcId);
            if (i >= 0) RemoveAt(i);
        }

        /// <summary>
        /// An index out of range returns null instead of throwing.
        /// </summary>
        public ICalrivexId this[int piIndex] => piIndex < InnerList.Count && piIndex >= 0 ? (ICalrivexId) InnerList[piIndex] : null;

        public ICalrivexId this[string pcId]
        {
            get
            {
                var i = IndexOf(pcId);
                if (i >= 0) return (ICalrivexId) InnerList[i];
                return null;
            }
        }
    }
}
