using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

// Lazy Man's version of the Directed Graph.  For blobby and quicky projects, this is the one to use
namespace ZenraTra.General
{
  /// <summary>
  /// Dgraph is a refinement of the Directed Graph Template class. 
  /// It abstracts the basic functions of the Directed graph, i.e. relationship/relation management, such that the only remaining extant methodware is Visiting.
  /// Since it handles all this rather tedious machinewear, the user is only then left with defining the methods of Visit, and its counterpart (UnVisit?).
  /// </summary>
  public class Dgraph : IDisposable
  {
    #region Enums, subclasses and delegate definitions

    /// <summary>
    /// ERelation is an identifier of the direction of examination for relation traversal.
    /// </summary>
    /// <remarks>
    /// The ERelation exists to denote which side of the graph you're looking at a question of. Since it's valid to ask "relative to me, 
    /// are you my parent or my child?", the enum will indicate which parent/child issue to consider.
    /// </remarks>

    public enum ERelation { Parents, Children };

    #region Vertex RelationEnumeration

    /// <summary>
    /// GraphEnum provides a generic enumeration of Vertices relative to the parent vertex.
    /// </summary>
    public class GraphEnum
    {
      /// <summary>
      /// _edg is the ring head the walk started from; _edgNext is the cursor, and it is set to null
      /// once the walk wraps back to the head.
      /// </summary>
      protected internal Edge _edg;
      protected internal Edge _edgNext;
      protected internal bool _bParents;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="vtx">Vertex</param>
      /// <param name="erel">ERelation</param>
      public GraphEnum(Vertex vtx, ERelation erel)
      {
        _bParents = (erel == ERelation.Parents);
        // A vertex's _edgParent heads the ring of edges where it is the child, linked through
        // _edgChildNext; _edgChild heads the ring where it is the parent, linked through
        // _edgParentNext.
        _edg = (_bParents) ? vtx._edgParent : vtx._edgChild;
        _edgNext = _edg;
      }

      /// <summary>
      /// NextVertex
      /// </summary>
      /// <returns>Vertex</returns>
      public Vertex NextVertex()
      {
        Edge e;
        return NextVertex(out e);
      }
      
      /// <summary>
      /// NextVertex
      /// </summary>
      /// <param name="edgFollowed">out Edge</param>
      /// <returns>Vertex</returns>
      public Vertex NextVertex(out Edge edgFollowed)
      {
        // On exhaustion, edgFollowed is null as well.
        edgFollowed = _edgNext;
        if (_edgNext == null) return null;
        Vertex vrt = null;
        if (_bParents)
        {
          vrt = _edgNext._vtxParent;
          _edgNext = _edgNext._edgChildNext;
        }
        else
        {
          vrt = _edgNext._vtxChild;
          _edgNext = _edgNext._edgParentNext;
        }
        // Each edge is yielded once; the walk ends when the next edge would be the starting one.
        if (_edgNext == _edg) _edgNext = null;
        return vrt;
      }

      /// <summary>
      /// NextEdge
      /// </summary>
      /// <returns>Edge</returns>
      public Edge NextEdge()
      {
        Edge edg = _edgNext;
        if (edg != null)
        {
          _edgNext = (_bParents) ? _edgNext._edgChildNext : _edgNext._edgParentNext;
          if (_edgNext == _edg) _edgNext = null;
        }
        return edg;
      }

      /// <summary>
      /// Returns the next edge in the list without enumerating the next element *or* advancing the list cursor.
      /// </summary>
      public Edge EdgeNext
      {
        // Peek only: null once the ring is exhausted or when the vertex had no edges in that
        // direction.
        get { return _edgNext; }
      }
    }

    /// <summary>
    /// RelationEnumerator provides a "Predicated" Graph Enumerator based on the type of the object.
    /// </summary>
    /// <typeparam name="TV">Vertex</typeparam>
    /// <typeparam name="TE">Edge</typeparam>
    public class RelationEnumerator<TV, TE> : GraphEnum where TV : Vertex where TE : Edge
    {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="vtx">Vertex</param>
      /// <param name="erel">ERelation</param>
      public RelationEnumerator(Vertex vtx, ERelation erel) : base (vtx, erel) { }

      /// <summary>
      /// GetNextVertex 
      /// </summary>
      /// <returns>TVertex</returns>
      public TV GetNextVertex()
      {
        Vertex vrt;
        Edge edg;
        while ((vrt = NextVertex(out edg)) != null)
        {
          // Both the edge and the neighbour must match the type arguments; non-matching entries
          // are skipped, not returned.
          if ((edg is TE) && (vrt is TV)) break;
        }
        return (TV)vrt;	// cast to null works - necessary in return, but flags an annoying warning
      }

      /// <summary>
      /// GetNextEdge
      /// </summary>
      /// <returns>TEdge</returns>
      public TE GetNextEdge()
      {
        Edge edg;
        while ((edg = NextEdge()) != null)
        {
          if (edg is TE) break;
        }
        return (TE)edg;	// cast to null works - necessary in return, but flags an annoying warning
      }
    }
    #endregion

    /// <summary>
    /// EntityEnumeration provides a Foreach enumerator for the graph, relative to Vertex type.
    /// </summary>
    /// <typeparam name="T">Vertex</typeparam>
    public class EntityEnumeration<T> : IEnumerable<T> where T : Dgraph.Anchor
    {
      private Dgraph _dg;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="dg"></param>
      public EntityEnumeration(Dgraph dg)
      {
        _dg = dg;
      }

      public IEnumerator<T> GetEnumerator()
      {
        // Walks the graph's anchor ring from just after the base sentinel until it returns to it.
        // Entries not of type T are skipped.
        Dgraph.Anchor ancNext = _dg.BaseAnchor.Next;
        while (!ancNext.Base)
        {
          T t = ancNext as T;
          if (t != null) yield return t;
          ancNext = ancNext.Next;
        }
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }
    }

    #endregion
    
    #region Structures

    /// <summary>
    /// EdgeIdentity serves as a hash table key for already-seen relationships.
    /// </summary>
    public struct EdgeIdentity
    {
      /// <summary>
      /// Holds only the two endpoint serials.
      /// </summary>
      private int iSerialParent;
      private int iSerialChild;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="edg"></param>
      public EdgeIdentity(Edge edg)
      {
        iSerialParent = edg.Parent.Serial;
        iSerialChild = edg.Child.Serial;
      }
    }
    #endregion

    #region Dgraph Anchor
    /// <summary>
    /// Topological Comparer allows you to build Comparers based on Vertex::TopLevel
    /// This provides an ordering for the graph
    /// </summary>
    public class TopologicalComparer : IComparer<Vertex>
    {
      /// <summary>
      /// Compares one Vertex to another
      /// </summary>
      /// <param name="x"></param>
      /// <param name="y"></param>
      /// <returns></returns>
      int IComparer<Vertex>.Compare(Vertex x, Vertex y)
      {
        // Ascending by TopLevel.
        return x.TopLevel - y.TopLevel;
      }
    }

    /// <summary>
    /// Provides the base for Node and Edge.  Maintains serial number, handles graph linkage and for overloaded Indexing function.
    /// </summary>
    public class Anchor
    {
      /// <summary>
      /// One counter shared by every anchor in every graph, base sentinels included, so serials are
      /// unique only within the process run.
      /// </summary>
      private static int _iSerialNext = 0;

      private Anchor _dlNext;
      private Anchor _dlPrev;
      private Dgraph _dgOwner;
      private int _iSerial = -1;
      private bool bBase = false;
      private int _iMark = 0;
      private int _iTopLevel = -1;

      internal Anchor()
      {
        // Starts as a one-element ring pointing at itself, with no owner.
        Reset();
        _iSerial = _iSerialNext++;
      }

      internal Anchor(bool bBase) : this()
      {
        this.bBase = bBase;
      }

      public int Serial
      {
        get { return _iSerial; }
      }

      public bool Base
      {
        get { return bBase; }
      }

      /// <summary>
      /// Property: DisplayName
      /// </summary>
      /// <remarks>The goal of this Property is to provide a DisplayName for things like NodeView or EdgeView.  DisplayName of course
      /// is not part of the base class of Anchor (since it's not known by anybody, since it is user defined) so a virtual property
      /// has been provided to make it possible for a derived class to override.  Of course, that does mean that the NodeView must
      /// access the actual child class to extract the DisplayName, but that was already necessary for NodeView to have exceptional 
      /// value.</remarks>
      public virtual string DisplayName
      {
        get
        {
          return ToString();
        }
      }

      /// <summary>
      /// Function: ToString
      /// </summary>
      /// <returns>string</returns>
      /// <remarks>Enhanced ToString to Display a Type and then the serial number.  This enhances debug-ability and may come in
      /// handy in some tree view code.</remarks>
      public override string ToString()
      {
        // Type name, then the serial, e.g. "Namespace.MyVertex:#12".
        return string.Format("{0}:#{1}", base.ToString(), _iSerial);
      }

      /// <summary>
      /// Property: IMark
      /// </summary>
      /// <remarks>The IMark property is used to mark Vertices as they're visited (the property is also utilized in other
      /// iterative operations throughout the code)</remarks>
      public int IMark
      {
        get { return _iMark; }
        set { _iMark = value; }
      }

      public int TopLevel
      {
        get { return _iTopLevel; }
        set { _iTopLevel = value; }
      }

      /// <summary>
      /// Inserts this anchor immediately after dl. Because new anchors go right after the base,
      /// enumeration yields the newest first.
      /// </summary>
      private void Link(Anchor dl)
      {
        _dlNext = dl._dlNext;
        dl._dlNext = this;
        _dlPrev = dl;
        _dlNext._dlPrev = this;
      }

      private void Unlink()
      {
        _dlNext._dlPrev = _dlPrev;
        _dlPrev._dlNext = _dlNext;
        // Leaves this anchor as a self-ring so Empty and later Link calls behave correctly.
        Reset();
      }

      private void Reset()
      {
        _dgOwner = null;
        _dlNext = this;
        _dlPrev = this;
      }

      internal bool Empty
      {
        // True for a base anchor with no other entries in its ring.
        get { return (Next == this); }
      }

      internal Anchor Next
      {
        get { return _dlNext; }
      }
      internal Anchor Previous
      {
        get { return _dlPrev; }
      }

      /// <summary>
      /// Property: Owner - used internally to manage the graph linkage and for external parties (like XML serialization) to 
      /// manage the same.
      /// </summary>
      protected internal Dgraph Owner
      {
        get { return _dgOwner; }
        set
        {
          // Reassigning the same owner raises no events.
          if (_dgOwner == value) return;  // no reset
          if (_dgOwner != null)
          {
            // Death fires while the anchor is still linked. Moving between graphs raises Death on
            // the old graph and then Birth on the new one.
            _dgOwner.Death(this);
            Unlink();
          }

          _dgOwner = value;
          if (_dgOwner != null)
          {
            // Birth fires only after the anchor is in the ring, so handlers can find it through
            // enumeration.
            Link(_dgOwner.BaseAnchor);
            _dgOwner.Birth(this);
          }
        }
      }

      protected internal void NotifyChange()
      {
        if (_dgOwner == null) return;
        _dgOwner.Change(this);
      }
    }
    #endregion

    #region Edges
    /// <summary>
    /// Edge is the base representation of a relationship that has been abstracted. The relationship from the parent to the child.
    /// </summary>
    /// <remarks>Edge used to be a lot more involved, but a good league of it has been generalized into the AnchorClass.</remarks>
    public class Edge : Anchor, IDisposable
    {
      #region protected internal data
      protected internal Vertex    _vtxChild;
      protected internal Vertex    _vtxParent;
      protected internal Edge      _edgChildNext;
      protected internal Edge      _edgChildPrev;
      protected internal Edge      _edgParentNext;
      protected internal Edge      _edgParentPrev;
      #endregion

      #region Constructor
      /// <summary>
      /// Reset is called first so Link's own Unlink sees consistent self-rings.
      /// </summary>
      protected internal Edge(Vertex vtxParent, Vertex vtxChild)
      {
        Reset();
        Link(vtxParent, vtxChild);
      }
      #endregion

      #region Public properties
      /// <summary>
      /// Property: Identity
      /// </summary>
      /// <remarks>Identity is used as a key by which to identify already established Edges.  It works in conjunction with the
      /// similarly named struct.</remarks>
      public EdgeIdentity Identity
      {
        get
        {
          return new EdgeIdentity(this);
        }
      }

      public void Dispose()
      {
        Unlink();
      }

      /// <summary>
      /// Property: Parent
      /// </summary>
      /// <remarks>The parent of the Edge is the object to which the edge is pointing.  Just by pure clever design, the diagraph source
      /// view is generated from Child to Parent (and since most object reference relationships are to the object being manipulated, that's actually
      /// the correct view) so Edge.Parent does end up being more or less the Origination of the structure.</remarks>
      public Vertex Parent { get { return _vtxParent; } }
      
      /// <summary>
      /// Property: Child
      /// </summary>
      /// <remarks>The Child is the resident of the object being examined.  It is, by a longstanding reference, the *originator* 
      /// of the relationship.</remarks>
      public Vertex Child { get { return _vtxChild; } }
      #endregion

      #region Implementation
      private void Reset()
      {
        _edgParentNext = this;
        _edgParentPrev = this;
        _edgChildNext = this;
        _edgChildPrev = this;
        _vtxParent = null;
        _vtxChild = null;
        // Detaches from the graph ring as well, raising Death if it had an owner.
        Owner = null;
      }
      #endregion

      #region Linkage and Unlinkage

      #region Link(s)
      internal void Link(Vertex vtxParent, Vertex vtxChild)
      {
        // Relinking an edge first detaches it from any earlier endpoints and graph.
        Unlink();
        LinkParent(vtxParent);
        LinkChild(vtxChild);
        // The edge joins the parent vertex's graph. Owner is set after both rings are joined, so
        // Birth handlers see both endpoints.
        Owner = vtxParent.Owner;
      }
      #endregion

      #region Unlink(s)
      internal void Unlink()
      {
        // Owner is cleared first so Death handlers still see the endpoints.
        Owner = null;
        UnlinkParent();
        UnlinkChild();
        Reset();
      }
      #endregion

      #region Destructor
      ~Edge()
      {
        Unlink();
      }
      #endregion

      #region Link/Unlink Primitives
      private void LinkParent(Vertex vtxParent)
      {
        _vtxParent = vtxParent;
        // First child edge of this vertex: it becomes a ring of one and the ring head.
        if (_vtxParent._edgChild == null)
        {
          _edgParentNext = this;
          _edgParentPrev = this;
          _vtxParent._edgChild = this;
          return;
        }
        
        // Otherwise inserted just before the head, i.e. at the tail, so children enumerate in
        // insertion order.
        _edgParentNext = _vtxParent._edgChild;
        _edgParentPrev = _edgParentNext._edgParentPrev;
        _edgParentPrev._edgParentNext = this;
        _edgParentNext._edgParentPrev = this;
      }

      /// <summary>
      /// Mirrors LinkParent, using the child vertex's parent-edge ring.
      /// </summary>
      private void LinkChild(Vertex vtxChild)
      {
        _vtxChild = vtxChild;
        if (_vtxChild._edgParent == null)
        {
          _edgChildNext = this;
          _edgChildPrev = this;
          _vtxChild._edgParent = this;
          return;
        }
        
        _edgChildNext = _vtxChild._edgParent;
        _edgChildPrev = _edgChildNext._edgChildPrev;
        _edgChildPrev._edgChildNext = this;
        _edgChildNext._edgChildPrev = this;
      }

      private void UnlinkParent()
      {
        // Already detached on this side; this makes repeated Unlink calls harmless.
        if (_vtxParent == null) return;
        _edgParentNext._edgParentPrev = _edgParentPrev;
        _edgParentPrev._edgParentNext = _edgParentNext;
        if (_vtxParent._edgChild == this)
        {
          // If this edge was the head, the head moves on; if it was the only edge, the ring
          // becomes null.
          _vtxParent._edgChild = _edgParentNext;
          if (_edgParentNext == this) _vtxParent._edgChild = null;
        }
        
        _edgParentNext = this;
        _edgParentPrev = this;
        _vtxParent = null;
      }

      private void UnlinkChild()
      {
        if (_vtxChild == null) return;
        _edgChildNext._edgChildPrev = _edgChildPrev;
        _edgChildPrev._edgChildNext = _edgChildNext;
        if (_vtxChild._edgParent == this)
        {
          // Same head handling as UnlinkParent, for the child's ring of parent edges.
          _vtxChild._edgParent = _edgChildNext;
          if (_edgChildNext == this) _vtxChild._edgParent = null;
        }

        _edgChildNext = this;
        _edgChildPrev = this;
        _vtxChild = null;
      }
      #endregion
      #endregion
    }
    #endregion

    #region Vertex
    /// <summary>
    /// Vertex represents a node in the Dgraph, to which Edges are attached.
    /// </summary>
    /// <remarks>Vertex was originally a fairly large corpus of code, but the commonality between Edge and Vertex has since been generalized into the Anchor class,
    /// leaving behind these concise specialized definitions.</remarks>
    public class Vertex : Anchor, IDisposable
    {
      #region protected internal data
      protected internal Edge _edgParent;
      protected internal Edge _edgChild;

      #endregion

      #region Constructor
      public Vertex(Dgraph dgOwner)
      {
        // Owner is still null here, so this Reset raises no events.
        Reset();
        // A vertex must always belong to a graph at construction.
        if (dgOwner == null) throw new ApplicationException("Dgraph.Vertex: cannot construct orphan Vertex");
        Owner = dgOwner;
      }
      #endregion

      #region Interface
      public void Dispose()
      {
        Unlink();
      }
      #endregion

      #region Implementation

      internal void Unlink()
      {
        // Each edge Unlink advances or clears the head, which is what ends the while loops below.
        UnlinkParents();
        UnlinkChildren();
        Reset();
      }

      private void Reset()
      {
        _edgParent = null;
        _edgChild = null;
        // Detaching from the graph raises Death for this vertex.
        Owner = null;
      }

      ~Vertex()
      {
        Unlink();
      }

      protected internal void UnlinkParents()
      {
        while (_edgParent != null) _edgParent.Unlink();
      }

      protected internal void UnlinkChildren()
      {
        while (_edgChild != null) _edgChild.Unlink();
      }

      protected string Indent(int i)
      {
        StringBuilder sb = new StringBuilder();
        while (i-- > 0) sb.Append("  ");
        return sb.ToString();
      }
      #endregion

      #region Consumer Code

      protected internal void Visit(ERelation erel)
      {
        // IMark 0 means unvisited; any positive mark means started or finished. This also stops
        // endless recursion on cycles, where an in-progress vertex contributes 1.
        if (IMark > 0) return;
        IMark = 1;

        GraphEnum ge = new GraphEnum(this, erel);
        int max = 0;
        Vertex vtx = null;
        while ((vtx = ge.NextVertex()) != null)
        {
          vtx.Visit(erel);
          if (vtx.IMark > max) max = vtx.IMark;
        }
        // The level is one more than the highest neighbour level. Example, Children on A->B->C:
        // C=1, B=2, A=3. Recursion depth equals the longest path length.
        IMark = max + 1;
      }
      #endregion
    }
    #endregion

    #region Dgraph implementation and interface

    #region Declarations

    /// <summary>
    /// DgraphBirthEvent
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="anc">Anchor</param>
    public delegate void EntityBirth(object sender, Anchor anc);

    /// <summary>
    /// DgraphDeathEvent
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="anc">Anchor</param>
    public delegate void EntityDeath(object sender, Anchor anc);

    /// <summary>
    /// DgraphChangeEvent
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="anc">Anchor</param>
    public delegate void EntityChange(object sender, Anchor anc);

    #endregion
    #region Implementation
    private EntityBirth EntityBirthEvent_;
    private EntityDeath EntityDeathEvent_;
    private EntityChange EntityChangeEvent_;
    private Anchor _anchor;

    public Dgraph()
    {
      // The sentinel owns itself and so sits in its own ring; Birth ignores it.
      _anchor = new Anchor(true);
      _anchor.Owner = this;
    }

    /// <summary>
    /// Entities
    /// </summary>
    /// <typeparam name="T">Anchor</typeparam>
    /// <returns>EntityEnumeration of T</returns>
    public EntityEnumeration<T> Entities<T>() where T : Anchor
    {
      return new EntityEnumeration<T>(this);
    }

    /// <summary>
    /// ListOf
    /// </summary>
    /// <typeparam name="T">Anchor</typeparam>
    /// <param name="cmpr">IComparer of T</param>
    /// <returns>List of T</returns>
    public List<T> ListOf<T>(IComparer<T> cmpr) where T : Anchor
    {
      EntityEnumeration<T> ee = new EntityEnumeration<T>(this);
      List<T> lst = new List<T>();
      foreach (var t in ee)
      {
        lst.Add(t);
      }
      // A null comparer keeps ring order, newest first.
      if (cmpr != null) lst.Sort(cmpr);
      return lst;
    }

    /// <summary>
    /// ListOf
    /// </summary>
    /// <typeparam name="T">Anchor</typeparam>
    /// <returns>List of T</returns>
    public List<T> ListOf<T>() where T : Anchor
    {
      return ListOf<T>(null);
    }

    /// <summary>
    /// IsEmpty
    /// </summary>
    /// <returns>bool</returns>
    public bool IsEmpty
    {
      get { return BaseAnchor.Empty; }
    }

    /// <summary>
    /// BaseAnchor
    /// </summary>
    internal Anchor BaseAnchor
    {
      get { return _anchor; }
    }

    /// <summary>
    /// EdgeAdd
    /// </summary>
    /// <param name="vtxFrom">Vertex</param>
    /// <param name="vtxTo">Vertex</param>
    /// <returns>Edge</returns>
    public Edge EdgeAdd(Vertex vtxFrom, Vertex vtxTo)
    {
      // The edge takes the graph of vtxFrom, the parent, not this instance. Duplicates are not
      // checked; see EdgeExists.
      return new Edge(vtxFrom, vtxTo);
    }

    /// <summary>
    /// EdgeExists
    /// </summary>
    /// <param name="vtxFrom">Vertex</param>
    /// <param name="vtxTo">Vertex</param>
    /// <returns>Edge</returns>
    public Edge EdgeExists(Vertex vtxFrom, Vertex vtxTo)
    {
      // Searches only the children of vtxFrom and returns the first matching edge, or null.
      GraphEnum ge = new GraphEnum(vtxFrom, ERelation.Children);
      Vertex vtx;
      Edge edg;
      while ((vtx = ge.NextVertex(out edg)) != null)
      {
        if (vtx == vtxTo) return edg;
      }
      return null;
    }

    /// <summary>
    /// ClearMarks
    /// </summary>
    protected void ClearMarks()
    {
      EntityEnumeration<Vertex> ee = Entities<Vertex>();
      foreach (var v in ee)
      {
        v.IMark = 0;
      }
    }

    /// <summary>
    /// VisitAll - convenience function to iterate over all vertices and "visit" them
    /// </summary>
    /// <param name="erel">ERelation</param>
    protected void VisitAll(ERelation erel)
    {
      EntityEnumeration<Vertex> ee = Entities<Vertex>();
      foreach (var v in ee)
      {
        v.Visit(erel);
      }
    }

    /// <summary>
    /// MinimizeTopLevels
    /// </summary>
    /// <remarks>
    /// Raises the TopLevel of each vertex that has children to one less than the lowest TopLevel among its children,
    /// repeating until no vertex changes.
    /// </remarks>
    protected void MinimizeTopLevels()
    {
      // Counts the vertices raised in a pass; passes repeat until a full pass raises none.
      int iMin = 0;
      do
      {
        iMin = 0;
        EntityEnumeration<Vertex> evtx = Entities<Vertex>();
        foreach (var vtx in evtx)
        {
          int iLowChildLevel = Int32.MaxValue;
          GraphEnum ge = new GraphEnum(vtx, ERelation.Children);
          Vertex vChild = null;
          while ((vChild = ge.NextVertex()) != null)
          {
            if (vChild.TopLevel < iLowChildLevel) iLowChildLevel = vChild.TopLevel;
          }
          // Vertices without children are left untouched.
          if (iLowChildLevel == Int32.MaxValue) continue;
          if (vtx.TopLevel < iLowChildLevel - 1)
          {
            // Levels only ever rise. Example after a Parents sort: R1->X->Y and R2->Y give R1=1,
            // R2=1, X=2, Y=3; R2 is then raised to 2, next to Y.
            vtx.TopLevel = iLowChildLevel - 1;
            iMin++;
          }
        }
      } while (iMin > 0);
    }

    /// <summary>
    /// TopologicalSort
    /// </summary>
    /// <param name="erel">ERelation</param>
    /// <remarks>The purpose of the Topological Sort is to create a parent-child relationship ordering of the graph. The topological 
    /// sort makes the Dgraph available in a hierarchized display system, such as a TreeView or OrderedList web structure.</remarks>
    public void TopologicalSort(ERelation erel, bool bMinimize)
    {
      // Marks must be zero beforehand, or Visit would treat stale marks as already visited.
      ClearMarks();                       // Reset state to "unvisited"
      VisitAll(erel);                     // Starting at the extremal vertices (top or bottom), "visit" the vertices to walk them in order
      EntityEnumeration<Vertex> evtx = Entities<Vertex>();
      foreach (var v in evtx)             // Once all visited vertices have been walked, the resulting vertex IMarks constitute the 
      {                                   // relative level of the vertices in the graph
        v.TopLevel = v.IMark;
      }
      if (bMinimize) MinimizeTopLevels();
    }

    /// <summary>
    /// IndexBySerial
    /// </summary>
    /// <returns>Hashtable</returns>
    /// <remarks>
    /// The purpose of the IndexBySerial is to resolve the serial number of an Anchor into the object itself. This is highly useful
    /// because the serialization policy of the Dgraph decomposes the relationship between one object and the next into just two
    /// serial numbers. The Index object permits the reformulation of those two serials into equivalent objects.
    /// </remarks>
    public Hashtable IndexBySerial()
    {
      Hashtable ht = new Hashtable();
      // The base serial maps to the graph itself rather than to the sentinel anchor.
      ht[BaseAnchor.Serial] = this;
      for (Anchor anc = BaseAnchor.Next; !anc.Base; anc = anc.Next)
      {
        ht[anc.Serial] = anc;
      }
      return ht;
    }

    /// <summary>
    /// Birth
    /// </summary>
    /// <param name="anc">Anchor</param>
    protected internal void Birth(Anchor anc)
    {
      if (anc == BaseAnchor) return;
      RaiseBirthEvent(anc);
    }

    /// <summary>
    /// Death
    /// </summary>
    /// <param name="anc">Anchor</param>
    protected internal void Death(Anchor anc)
    {
      if (anc == BaseAnchor) return;
      RaiseDeathEvent(anc);
    }

    public event EntityBirth EntityBirthEvent
    {
      add
      {
        // Lock-free add: retries until no other thread has replaced the delegate between the read
        // and the swap.
        EntityBirth ebEvent = EntityBirthEvent_;
        EntityBirth ebPriorEvent;
        do
        {
          ebPriorEvent = ebEvent;
          EntityBirth ebComposedEvent = (EntityBirth)Delegate.Combine(ebPriorEvent, value);
          ebEvent = System.Threading.Interlocked.CompareExchange(ref EntityBirthEvent_, ebComposedEvent, ebPriorEvent);
        } while (ebEvent != ebPriorEvent);
      }
      remove
      {
        // Same retry loop as add, using Delegate.Remove.
        EntityBirth ebEvent = EntityBirthEvent_;
        EntityBirth ebPriorEvent;
        do
        {
          ebPriorEvent = ebEvent;
          EntityBirth ebComposedEvent = (EntityBirth)Delegate.Remove(ebPriorEvent, value);
          ebEvent = System.Threading.Interlocked.CompareExchange(ref EntityBirthEvent_, ebComposedEvent, ebPriorEvent);
        } while (ebEvent != ebPriorEvent);
      }
    }

    public event EntityDeath EntityDeathEvent
    {
      add
      {
        EntityDeath edEvent = EntityDeathEvent_;
        EntityDeath edPriorEvent;
        do
        {
          edPriorEvent = edEvent;
          EntityDeath edComposedEvent = (EntityDeath)Delegate.Combine(edPriorEvent, value);
          edEvent = System.Threading.Interlocked.CompareExchange(ref EntityDeathEvent_, edComposedEvent, edPriorEvent);
        } while (edEvent != edPriorEvent);
      }
      remove
      {
        EntityDeath edEvent = EntityDeathEvent_;
        EntityDeath edPriorEvent;
        do
        {
          edPriorEvent = edEvent;
          EntityDeath edComposedEvent = (EntityDeath)Delegate.Remove(edPriorEvent, value);
          edEvent = System.Threading.Interlocked.CompareExchange(ref EntityDeathEvent_, edComposedEvent, edPriorEvent);
        } while (edEvent != edPriorEvent);
      }
    }

    /// <summary>
    /// Change
    /// </summary>
    /// <param name="anc">Anchor</param>
    protected internal void Change(Anchor anc)
    {
      if (anc == BaseAnchor) return;
      RaiseChangeEvent(anc);
    }

    public event EntityChange EntityChangeEvent
    {
      add
      {
        EntityChange ecEvent = EntityChangeEvent_;
        EntityChange ecPriorEvent;
        do
        {
          ecPriorEvent = ecEvent;
          EntityChange ecComposedEvent = (EntityChange)Delegate.Combine(ecPriorEvent, value);
          ecEvent = System.Threading.Interlocked.CompareExchange(ref EntityChangeEvent_, ecComposedEvent, ecPriorEvent);
        } while (ecEvent != ecPriorEvent);
      }
      remove
      {
        EntityChange ecEvent = EntityChangeEvent_;
        EntityChange ecPriorEvent;
        do
        {
          ecPriorEvent = ecEvent;
          EntityChange ecComposedEvent = (EntityChange)Delegate.Remove(ecPriorEvent, value);
          ecEvent = System.Threading.Interlocked.CompareExchange(ref EntityChangeEvent_, ecComposedEvent, ecPriorEvent);
        } while (ecEvent != ecPriorEvent);
      }
    }

    private void RaiseBirthEvent(Anchor anc)
    {
      if (EntityBirthEvent_ == null) return;

      // Handlers run in order; an exception from one stops those after it and propagates to
      // whoever changed the owner.
      foreach (var ve in EntityBirthEvent_.GetInvocationList())
      {
        EntityBirth BirthInvoker = (EntityBirth)ve;
        BirthInvoker(this, anc);
      }
    }

    private void RaiseDeathEvent(Anchor anc)
    {
      if (EntityDeathEvent_ == null) return;

      foreach (var ve in EntityDeathEvent_.GetInvocationList())
      {
        EntityDeath DeathInvoker = (EntityDeath)ve;
        DeathInvoker(this, anc);
      }
    }

    private void RaiseChangeEvent(Anchor anc)
    {
      if (EntityChangeEvent_ == null) return;

      foreach (var ve in EntityChangeEvent_.GetInvocationList())
      {
        EntityChange ChangeInvoker = (EntityChange)ve;
        ChangeInvoker(this, anc);
      }
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~Dgraph()
    {
      Dispose();
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public virtual void Dispose()
    {
      // Each Dispose removes that entry from the ring; a vertex also removes all its edges. The
      // loop ends when only the sentinel remains.
      while (!BaseAnchor.Empty)
      {
        Anchor anc = BaseAnchor.Next;
        Vertex vrt = (anc as Vertex);
        Edge edg = null;
        if (vrt != null) vrt.Dispose();
        else
        {
          edg = (anc as Edge);
          if (edg != null) edg.Dispose();
        }
      }
    }
    #endregion
    #endregion
  }
}
