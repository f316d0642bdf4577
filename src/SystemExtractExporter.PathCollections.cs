/*
 * Helper collections for the system extract export that key data by component hierarchy paths
 * (lists of component prototypes), optionally grouped first by root composition. Paths are
 * compared element by element through ComponentHierarchyEqualityComparer, so two separate lists
 * holding the same prototypes in the same order find the same entry. Most types copy the caller's
 * path list before storing it as a key, so later changes to that list do not affect stored keys.
 * The SwaSwcPath family shares one create-or-update routine that the derived types plug their set,
 * dictionary or dictionary-of-sets logic into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        /// <summary>
        /// Treats two paths as equal when they hold equal prototypes in the same order, regardless
        /// of list identity.
        /// </summary>
        private class ComponentHierarchyEqualityComparer : IEqualityComparer<IList<ISwComponentPrototype>>
        {
            public bool Equals(IList<ISwComponentPrototype> x, IList<ISwComponentPrototype> y)
            {
                return x.SequenceEqual(y);
            }

            public int GetHashCode(IList<ISwComponentPrototype> obj)
            {
                // Folds element hashes from seed 19 with factor 31, so order matters: for [a, b]
                // the result is (19*31 + hash(a))*31 + hash(b), and an empty path hashes to 19.
                return obj.Aggregate(19, (i, prototype) => (i * 31) + prototype.GetHashCode());
            }
        }

        /// <summary>
        /// Groups values per root composition; repeated values for a root collapse because each
        /// root's values live in a HashSet.
        /// </summary>
        private class SwaSet<T> : Dictionary<IRootSwCompositionPrototype, ISet<T>>
        {
            public void SetOrAdd(IRootSwCompositionPrototype root, T value)
            {
                if (ContainsKey(root))
                {
                    this[root].Add(value);
                }
                else
                {
                    this.Add(root, new HashSet<T> {value});
                }
            }
        }


        /// <summary>
        /// Two-level map from root composition to path to value, where the inner map uses the
        /// element-wise path comparer.
        /// </summary>
        private class SwaSwcPath<T> : Dictionary<IRootSwCompositionPrototype,
            IDictionary<IList<ISwComponentPrototype>, T>>
        {
            /// <summary>
            /// Calls setAction on the stored value when root and path already exist, and calls
            /// createFunc only when the path is new, so the two delegates never run together.
            /// </summary>
            public void SetOrAdd(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list,
                Action<T> setAction, Func<T> createFunc)
            {
                if (ContainsKey(root))
                {
                    var outDict = this[root];
                    if (outDict.ContainsKey(list))
                    {
                        setAction(outDict[list]);
                    }
                    else
                    {
                        // The path is copied before becoming a key so the caller may keep mutating
                        // its own list.
                        outDict.Add(new List<ISwComponentPrototype>(list), createFunc());
                    }
                }
                else
                {
                    // A first entry for a root also builds that root's path dictionary with the
                    // hierarchy comparer; later paths for the root go through the branch above.
                    this.Add(root, new Dictionary<IList<ISwComponentPrototype>, T>(new ComponentHierarchyEqualityComparer())
                    {
                        {new List<ISwComponentPrototype>(list), createFunc()}
                    });
                }
            }

            /// <summary>
            /// Returns default (null for reference types) when either the root or the path is
            /// unknown, rather than throwing.
            /// </summary>
            public T Get(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list)
            {
                if (ContainsKey(root))
                {
                    if (this[root].ContainsKey(list))
                    {
                        return this[root][list];
                    }
                }

                return default;
            }
        }

        private class SwaSwcPathSet<T> : SwaSwcPath<ISet<T>>
        {
            /// <summary>
            /// Hides Dictionary.Add: creates the set with the element for a new path, or adds the
            /// element to the existing set.
            /// </summary>
            public new void Add(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, T element)
            {
                SetOrAdd(root, list, set => { set.Add(element); }, () => new HashSet<T>{element});
            }

            public bool Contains(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, T element)
            {
                var s = this.Get(root, list);
                // An unknown root or path counts as not containing the element.
                return s != null && s.Contains(element);
            }
        }

        private class SwaSwcPathDict<TKey, TValue> : SwaSwcPath<IDictionary<TKey, TValue>>
            where TKey : class
            where TValue : class
        {
            public void Set(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, TKey key,
                TValue value)
            {
                // Overwrites an existing key's value; a new path starts with a dictionary holding
                // just this pair.
                SetOrAdd(root, list, dict =>
                {
                    if (dict.ContainsKey(key))
                    {
                        dict[key] = value;
                    }
                    else
                    {
                        dict.Add(key, value);
                    }
                }, () => new Dictionary<TKey, TValue>{{key, value}});
            }

            public bool Contains(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, TKey key)
            {
                // A null key short-circuits to false before any lookup.
                if (key == null)
                {
                    return false;
                }

                var dict = this.Get(root, list);
                return (dict != null && dict.ContainsKey(key));
            }

            public TValue Get(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, TKey key)
            {
                if (key == null)
                {
                    // A null key, an unknown root or path, or a missing key all yield null, so
                    // callers cannot tell a stored null value from an absent one.
                    return null;
                }

                var dict = this.Get(root, list);
                if (dict == null || !dict.ContainsKey(key))
                {
                    return null;
                }

                return dict[key];
            }

            /// <summary>
            /// Get the key corresponding to a value from this dictionary
            /// </summary>
            ///
            /// <param name="root">The root composition</param>
            /// <param name="list">The Swc hierarchy path</param>
            /// <param name="value">The value</param>
            /// <returns>The key</returns>
            public TKey GetKey(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, TValue value)
            {
                var dict = Get(root, list);
                if (dict == null)
                {
                    return null;
                }

                // Because TValue is class-constrained, == compares references; the first matching
                // entry in enumeration order wins, and with no match the default pair's key is
                // null.
                return dict.FirstOrDefault(entry => entry.Value == value).Key;
            }
        }

        private class SwaSwcPathDictSet<TKey, TSetValue>
            : SwaSwcPath<IDictionary<TKey, ISet<TSetValue>>>
        {
            /// <summary>
            /// Adds value to the set under key for this root and path, creating the path's
            /// dictionary and the key's set as needed.
            /// </summary>
            public void Add(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, TKey key,
                TSetValue value)
            {
                SetOrAdd(root, list, dict =>
                {
                    if (dict.ContainsKey(key))
                    {
                        dict[key].Add(value);
                    }
                    else
                    {
                        dict.Add(key, new HashSet<TSetValue> {value});
                    }
                }, () => new Dictionary<TKey, ISet<TSetValue>>
                {
                    {key, new HashSet<TSetValue> {value}}
                });
            }

            public ISet<TSetValue> Get(IRootSwCompositionPrototype root, IList<ISwComponentPrototype> list, TKey key)
            {
                var outerDict = this.Get(root, list);
                if (outerDict == null || !outerDict.ContainsKey(key))
                {
                    return null;
                }

                // Returns the stored set itself, so adding to it changes the collection's
                // contents.
                return outerDict[key];
            }
        }


        /// <summary>
        /// Path-keyed lists ordered with longer paths first.
        /// </summary>
        private class SortedSwcPathList<T> :
            SortedDictionary<IList<ISwComponentPrototype>, IList<T>>
        {
            public SortedSwcPathList() : base(new DescendingListCountComparer())
            {
            }

            /// <summary>
            /// Copies the path so the stored key is a separate list from the caller's.
            /// </summary>
            public void Add(IEnumerable<ISwComponentPrototype> list, IList<T> value)
            {
                base.Add(new List<ISwComponentPrototype>(list), value);
            }

            private class DescendingListCountComparer : IComparer<IList<ISwComponentPrototype>>
            {
                public int Compare(IList<ISwComponentPrototype> x, IList<ISwComponentPrototype> y)
                {
                    // Null sorts after any list: a non-null x against a null y gives -1, two nulls
                    // give 0.
                    if (x == null || y == null)
                    {
                        if (x != null)
                        {
                            return -1;
                        }

                        return y != null ? 1 : 0;
                    }

                    var listCountDiff = y.Count - x.Count;
                    var hashCodeDiff = y.GetHashCode() - x.GetHashCode();
                    // The count difference is doubled so it always outweighs the hash term clamped
                    // to -1..1; for x with 2 elements and y with 3, the result is 2 plus at most
                    // 1, so the longer y comes first. Equal counts fall back to the lists' hash
                    // codes, and 0 results only when counts and hash codes both match.
                    return listCountDiff * 2 + Math.Max(-1, Math.Min(1, hashCodeDiff));
                }
            }
        }

        /// <summary>
        /// Path-keyed sets with no root grouping, using the element-wise path comparer.
        /// </summary>
        private class SwcPathSet<T> : Dictionary<IList<ISwComponentPrototype>, ISet<T>>
        {
            public SwcPathSet() : base(new ComponentHierarchyEqualityComparer())
            {
            }

            public void Add(IList<ISwComponentPrototype> list, T value)
            {
                if (ContainsKey(list))
                {
                    this[list].Add(value);
                }
                else
                {
                    // A new path stores a copy of the list together with a new set holding the
                    // value.
                    Add(new List<ISwComponentPrototype>(list), new HashSet<T> {value});
                }
            }

            public bool Contains(IList<ISwComponentPrototype> list, T value)
            {
                // An unknown path counts as not containing the value.
                return ContainsKey(list) && this[list].Contains(value);
            }
        }

        private class SwcPathDictDict<TKey1, TKey2, TValue>
            : Dictionary<IList<ISwComponentPrototype>, IDictionary<TKey1, IDictionary<TKey2, TValue>>>
            where TValue : class
        {
            public SwcPathDictDict() : base(new ComponentHierarchyEqualityComparer())
            {
            }

            public void Add(IList<ISwComponentPrototype> list, TKey1 key1, IDictionary<TKey2, TValue> dict)
            {
                // A null or empty dictionary is ignored, so no path or key1 entry is ever created
                // empty.
                if (dict == null || dict.Count == 0)
                {
                    return;
                }

                if (ContainsKey(list))
                {
                    var outerDict = this[list];
                    if (outerDict.ContainsKey(key1))
                    {
                        var innerDict = outerDict[key1];
                        // Merges into the existing inner dictionary, with incoming values
                        // replacing ones stored under the same key.
                        foreach (var pair in dict)
                        {
                            if (innerDict.ContainsKey(pair.Key))
                            {
                                innerDict[pair.Key] = pair.Value;
                            }
                            else
                            {
                                innerDict.Add(pair.Key, pair.Value);
                            }
                        }
                    }
                    else
                    {
                        // The incoming dictionary is copied so later changes to it do not reach
                        // the stored entry.
                        outerDict.Add(key1, new Dictionary<TKey2, TValue>(dict));
                    }
                }
                else
                {
                    Add(new List<ISwComponentPrototype>(list),
                        new Dictionary<TKey1, IDictionary<TKey2, TValue>>
                        {
                            {key1, new Dictionary<TKey2, TValue>(dict)}
                        });
                }
            }

            /// <summary>
            /// Returns the stored inner dictionary itself, or null when the path or key1 is
            /// unknown.
            /// </summary>
            public IDictionary<TKey2, TValue> Get(IList<ISwComponentPrototype> list, TKey1 key1)
            {
                if (ContainsKey(list))
                {
                    var outerDict = this[list];
                    if (outerDict.ContainsKey(key1))
                    {
                        return outerDict[key1];
                    }
                }

                return null;
            }
        }
    }
}
