/*
 * Pairs imported IFC rooms with existing IRoom objects and returns an array aligned index for
 * index with the sources, holding null where nothing matched. Candidate rooms are indexed by name,
 * by identification long name and by identification GUID. Each source tries these indexes in a
 * fixed order and then falls back to a substring search. A matched room leaves the candidate list
 * and every index entry pointing to it, so no room is assigned twice and earlier sources take
 * priority.
 */
using System.Linq;
using categories.BaseClasses;
using telrara.Objects;

namespace categories.BIM
{
    public static class IfcRoomMatcher
    {
        public static IRoom[] Match(System.Collections.Generic.IList<IfcRoomDto> sources, System.Collections.Generic.IEnumerable<IRoom> availableRooms)
        {
            // The array is sized before the null check, so callers get one slot per source even
            // when availableRooms is null; a null sources list gives an empty array.
            var result = new IRoom[sources != null ? sources.Count : 0];
            if (sources == null || availableRooms == null) return result;

            var remaining = availableRooms.ToList();
            var byName = new System.Collections.Generic.Dictionary<string, IRoom>(System.StringComparer.InvariantCultureIgnoreCase);
            var byLongName = new System.Collections.Generic.Dictionary<string, IRoom>(System.StringComparer.InvariantCultureIgnoreCase);
            var byGuid = new System.Collections.Generic.Dictionary<string, IRoom>(System.StringComparer.Ordinal);
            var ambiguousLongNames = new System.Collections.Generic.HashSet<string>(System.StringComparer.InvariantCultureIgnoreCase);

            foreach (var r in remaining)
            {
                // When two rooms share a name, the later room in the list holds this key.
                byName[r.Name] = r;
                var id = r.getChildCast<IIfcIdentification>();
                if (id != null)
                {
                    var longName = id.LongName;
                    if (!string.IsNullOrEmpty(longName))
                    {
                        // Once a long name has been seen twice, it is dropped from byLongName and
                        // remembered as ambiguous, so a later room cannot re-add it. For example,
                        // rooms A, B and C all with long name X leave X unmatched by long name.
                        if (byLongName.ContainsKey(longName) || ambiguousLongNames.Contains(longName))
                        {
                            // несколько помещений с одинаковой расшифровкой – однозначно сопоставить нельзя
                            byLongName.Remove(longName);
                            ambiguousLongNames.Add(longName);
                        }
                        else
                        {
                            byLongName[longName] = r;
                        }
                    }

                    if (!string.IsNullOrEmpty(id.Guid)) byGuid[id.Guid] = r;
                }
            }

            for (int i = 0; i < sources.Count; i++)
            {
                var src = sources[i];
                if (src == null) continue;
                IRoom match = null;

                // The lookups run in this order: GUID, the source LongName against room names, the
                // source Name against room names, then both against long names. A failed
                // TryGetValue resets match to null before the next attempt.
                if (!string.IsNullOrEmpty(src.GlobalId) && byGuid.TryGetValue(src.GlobalId, out match)) { }
                else if (src.LongName != null && byName.TryGetValue(src.LongName, out match)) { }
                else if (src.Name != null && byName.TryGetValue(src.Name, out match)) { }
                else if (src.LongName != null && byLongName.TryGetValue(src.LongName, out match)) { }
                else if (src.Name != null && byLongName.TryGetValue(src.Name, out match)) { }
                else match = FindByPartialName(src, remaining);

                // The room is consumed right after matching, so the result depends on the order of
                // the sources.
                if (match != null)
                {
                    result[i] = match;
                    Consume(match, remaining, byName, byLongName, byGuid);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first remaining room whose name contains, or is contained in, the source
        /// Name or LongName, ignoring case. For example, a room named 101 matches a source Name of
        /// 1015.
        /// </summary>
        private static IRoom FindByPartialName(IfcRoomDto src, System.Collections.Generic.List<IRoom> available)
        {
            foreach (var r in available)
            {
                if (!string.IsNullOrEmpty(src.Name)
                    && (r.Name.IndexOf(src.Name, System.StringComparison.InvariantCultureIgnoreCase) >= 0
                        || src.Name.IndexOf(r.Name, System.StringComparison.InvariantCultureIgnoreCase) >= 0))
                    return r;

                if (!string.IsNullOrEmpty(src.LongName)
                    && (r.Name.IndexOf(src.LongName, System.StringComparison.InvariantCultureIgnoreCase) >= 0
                        || src.LongName.IndexOf(r.Name, System.StringComparison.InvariantCultureIgnoreCase) >= 0))
                    return r;
            }

            return null;
        }

        private static void Consume(IRoom room, System.Collections.Generic.List<IRoom> available,
            System.Collections.Generic.Dictionary<string, IRoom> byName,
            System.Collections.Generic.Dictionary<string, IRoom> byLongName,
            System.Collections.Generic.Dictionary<string, IRoom> byGuid)
        {
            available.Remove(room);

            RemoveIfPointsTo(byName, room.Name, room);
            var id = room.getChildCast<IIfcIdentification>();
            if (id != null)
            {
                RemoveIfPointsTo(byLongName, id.LongName, room);
                RemoveIfPointsTo(byGuid, id.Guid, room);
            }
        }

        private static void RemoveIfPointsTo(System.Collections.Generic.Dictionary<string, IRoom> index, string key, IRoom room)
        {
            if (string.IsNullOrEmpty(key)) return;
            IRoom existing;
            // ReferenceEquals keeps a key that now belongs to another room with the same name or
            // GUID, which can happen after an overwrite.
            if (index.TryGetValue(key, out existing) && ReferenceEquals(existing, room))
                index.Remove(key);
        }
    }
}
