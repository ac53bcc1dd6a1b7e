using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace ZenraTra.General
{
    public partial class HTBase : IEnumerable<HTBase>, IComparable<HTBase>
    {
        /// <summary>
        /// Subordinates. Can be added via the Children list and/or the 
        /// Add() method on this HierarchicalThing class. As there's no nice way
        /// to inherit generic constructors, the correct type of descendant can't be
        /// passed in rather than the default HierarchicalThing child. 
        /// </summary>
        private List<HTBase> lstChildren = new List<HTBase>();
        public List<HTBase> Children
        {
            get
            {
                return lstChildren;
            }
        }
        public int ChildCount
        {
            get
            {
                return lstChildren.Count;
            }
        }
        /// <summary>
        /// virtual because it'll normally be overridden to ensure the appropriate
        /// derived HierarchicalThing - with any subordinate dependents - type is present
        /// to generate and then add.
        /// </summary>
        public virtual void Add(HTBase ht)
        {
            this.Children.Add(ht);
        }
        /// <summary>
        /// Could have also been a full ArrayList descendent... But then it would need 
        /// all the code which was already being inherited in the List<HTBase> here...
        /// </summary>
        public HTBase()
        {
        }
        /// <summary>
        /// Because HierarchicalThing is an HTBase child, this method ends up as a template for anything
        /// further down the chain.
        /// </summary>
        public virtual HTSub Clone<HTSub>(bool bDeep) where HTSub : HTBase
        {
            // MemberwiseClone copies the lstChildren reference, so a shallow clone shares one
            // child list with the original, and adding a child to either affects both.
            HTSub clone = (HTSub)this.MemberwiseClone();
            if (bDeep)
            {
                ///
                /// Now replace the children with clones of those as well - if any exist
                /// 
                clone.lstChildren = new List<HTBase>();
                foreach (HTBase child in this.Children)
                {
                    // Every child must be an HTSub, or this throws InvalidCastException.
                    HTSub htsChild = (HTSub)child;
                    HTSub htsCloneChild = htsChild.Clone<HTSub>(bDeep);
                    // Goes through the virtual Add, so any override also runs for cloned children.
                    clone.Add(htsCloneChild);
                }
            }
            return clone;
        }

        public void SetChildren<S>(IEnumerable<S> ienumChildren) where S : HTBase
        {
            // If ienumChildren is this node's own Children list, it is emptied before it is read
            // and the node ends up with no children.
            this.Children.Clear();
            foreach (S child in ienumChildren)
            {
                this.Add(child);
            }
        }

        public IEnumerable<T> EnumerateAs<T>() where T : HTBase
        {
            // Enumerating "this" walks only the direct children, not this node or deeper
            // descendants.
            foreach (HTBase htb in this)
            {
                T t = htb as T;
                if (t != null)
                    yield return t;
            }
        }
        /// <summary>
        /// C# 3 is very powerful at precensoring direciton lists and suppressing unwanted sub items
        /// Here we offer an enumerator for parent items (full containers) as above, but C#3 would require
        /// an overriding class everytime something's added which screws around with the overall design
        /// idea. C# 4 can do it here, so here it is. ALL HTBase's in the structure make their way to yield,
        /// can't limit here, gotta do that outside. Well defined pattern though.
        /// </summary>
        public IEnumerable<HTBase> EnumerateFully()
        {
            // Iterative post-order walk: each node is yielded after all its descendants, and this
            // node comes last. Example: root with children A (child B) and C yields B, A, C, root.
            Stack<ParentIndexer> stkParents = new Stack<ParentIndexer>();
            stkParents.Push(new ParentIndexer(this));

            while (stkParents.Count > 0)
            {
                ParentIndexer eidx = stkParents.Peek();
                if ((eidx.Parent.Children != null) && (eidx.ChildIndex < eidx.Parent.Children.Count))
                    stkParents.Push(new ParentIndexer(eidx.Parent.Children[eidx.ChildIndex++]));
                else
                {
                    yield return eidx.Parent;
                    stkParents.Pop();
                }
            }
        }
        /// <summary>
        /// Both iterative and internal-state implemented, more complex procedures for enumerable
        /// parents which have balanced/recursively nested children. Here's the client side implementation
        /// of a multi-var enumeration - since now we're handling the extra separate indices. The ParentIndexer
        /// class is just two fields - visible to the client side also - which now are being treated
        /// almost like locals, but as if your language bothered to incorporate iterator yield return statements
        /// inside different methods. Good job C#.NET!
        /// 
        /// Enumerate a full single-threaded walk-the-dom of this node, recursively through its
        /// children and their children etc. Haven't thought of a better design - without using
        /// more _member_ variables or methods with recursively encoded complex parameters.
        /// 
        /// Hence Stack<ParentIndexer> - track the users key parameters in here while returning
        /// to the user via yield so it gets a nice simple walk through all HTBase elements.
        ///
        /// Super cheap but normally-bad practice multipass eumeration given how two
        /// successive iterators can take place with this setup. Normally we'd headline the use
        /// of multiple threads to get rid of the shared lstParents, but here it's so cheap and
        /// clean that it's not going to lead to badly controllable code at all.
        /// </summary>
        public ParentIndexerList BeginParentEnumeration()
        {
            // The list is the path from the root to the current node. It starts with only the
            // root, which the caller handles before calling ContinueParentEnumeration.
            return new ParentIndexerList(){new ParentIndexer(this)};
        }
        /// <summary>
        /// Each call moves one step in pre-order and changes the list passed in. The returned
        /// list's last entry is the newly reached node, and null means the walk is finished.
        /// Typical loop: list = BeginParentEnumeration(); then while ((list =
        /// ContinueParentEnumeration(list)) != null).
        /// </summary>
        public static ParentIndexerList ContinueParentEnumeration(ParentIndexerList lstParents)
        {
            while (lstParents.Count > 0)
            {
                ParentIndexer eidx = lstParents.GetLast();
                if ((eidx.Parent.Children != null) && (eidx.ChildIndex < eidx.Parent.Children.Count))
                {
                    lstParents.Add(new ParentIndexer(eidx.Parent.Children[eidx.ChildIndex++]));
                    return lstParents;
                }
                // Drops frames whose children are all visited, backing up the path until a frame
                // has an unvisited child.
                lstParents.RemoveLast();
            }
            return null;
        }
        /// <summary>
        /// Not minimum storage, but minimal problem :). Return ALL items of the specified type
        /// which reside in this node and below it. The lambda style filter which we used to
        /// offer only the first child item of the correct type now no longer binds to the scoping
        /// of only the first item in story. Bonus.
        /// </summary>
        public IEnumerable<List<HTSub>> EnumerateParentally<HTSub>() where HTSub : HTBase
        {
            // Not an iterator itself, so the type check below runs immediately at call time rather
            // than on the first MoveNext.
            List<HTSub> lhts = new List<HTSub>();
            HTSub hts = this as HTSub;
            if (hts == null)
                throw new ApplicationException("unexpected type in HTBase.EnumerateParentally");
            lhts.Add(hts);
            return enumerateParentallyHelper<HTSub>(lhts);
        }
        /// <summary>
        /// Pre-order walk that yields one path per node, from the root down to that node.
        /// </summary>
        private static IEnumerable<List<HTSub>> enumerateParentallyHelper<HTSub>(List<HTSub> lhts) where HTSub:HTBase
        {
            /// 
            /// The lhts list shouldn't be empty and last time we were under a return yield it should
            /// still only have one more child tha the last time. Send it!
            ///
            yield return lhts;
            /// 
            /// Now the hierarchical depth-first search style way to progress: Enumerate over all
            /// the children of the last item in the new lhts
            /// 
            HTSub htsParent = lhts.Last(hts => true);
            foreach (HTBase child in htsParent.Children)
            {
                // Every descendant must be an HTSub, or enumeration throws InvalidCastException
                // when it reaches that child.
                HTSub htsNext = (HTSub)child;
                // Copied so that sibling paths never share a list, and paths already returned to
                // the caller stay unchanged.
                List<HTSub> lhtsNext = new List<HTSub>(lhts);
                lhtsNext.Add(htsNext);
                /// 
                /// Alternatively - since we're only throwing back whatever we got from the helper
                /// functions - we could have had this method as an enumerable of enumerables,
                /// and a children enumerable and they'll all be flattened for us automatically because
                /// of the lambda and yield magic. Brilliant! And not what I was really trying to do here,
                /// since the client doesn't need to know about the parent paths. 
                /// 
                foreach (List<HTSub> lhtsChild in enumerateParentallyHelper<HTSub>(lhtsNext))
                    yield return lhtsChild;
            }
        }
        /// <summary>
        /// Given a criterion defined in the caller, return the first object in the
        /// tree heirarchy which matches it. It's likely to come from deep within
        /// the structure, hence the inclusion of the whole 'path' in a List<HTSub>
        /// of all the parents-in-line which are ordered from shallowest to deepest.
        /// The last object in the returned list is of course the matching object
        /// itself. As the results only depend on the arguments, this is a static
        /// method.
        /// </summary>
        public static List<HTSub> SearchParentally<HTSub>(HTSub htsBase, Func<List<HTSub>, bool> funcMatch)
            where HTSub : HTBase
        {
            // Returns the first path, in pre-order, that the match function accepts, and null when
            // none does. The tested node is the last element of each path.
            foreach (List<HTSub> lhtsMatch in htsBase.EnumerateParentally<HTSub>())
            {
                if (funcMatch(lhtsMatch))
                    return lhtsMatch;
            }
            return null;
        }
        /// <summary>
        /// One walk frame: a node plus the index of its next child to visit.
        /// </summary>
        public class ParentIndexer
        {
            public ParentIndexer(HTBase htParent)
            {
                Parent = htParent;
                ChildIndex = 0;
            }
            public HTBase Parent { get; internal set; }
            public int ChildIndex { get; internal set; }
        }
        public class ParentIndexerList : List<ParentIndexer>
        {
            public List<HTBase> ToList()
            {
                List<HTBase> lstOut = new List<HTBase>();
                // Produces the path's nodes from root to current. List<T>'s own ForEach is used
                // here rather than the extension method.
                this.ForEach( pi => { lstOut.Add(pi.Parent);});
                return lstOut;
            }
        }


        #region Make the type IEnumerable _OVER_ _TYPED_ HTBase's themselves
        IEnumerator<HTBase> IEnumerable<HTBase>.GetEnumerator()
        {
            // The boxed List<HTBase>.Enumerator implements IEnumerator<HTBase>, so this cast
            // succeeds. Only direct children are enumerated.
            return (IEnumerator<HTBase>)this.Children.GetEnumerator();
        }
        #endregion
        #region Make the type IEnumerable _OVER_ HTBase's themselves
        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Children.GetEnumerator();
        }
        #endregion
        #region IComparable<HTBase> Members
        int IComparable<HTBase>.CompareTo(HTBase other)
        {
            return this.Compare(other);
        }
        /// <summary>
        /// The ordering hook for derived things. HTBase holds nothing but its children, so its
        /// own order is by ChildCount, fewer children first.
        /// </summary>
        public virtual int Compare(HTBase other)
        {
            return this.ChildCount.CompareTo(other.ChildCount);
        }
        #endregion
    }
}
