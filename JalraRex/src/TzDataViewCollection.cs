/*
 * Keeps at most one data view per view type in a hashtable keyed by the view's enum value. Adding
 * a view whose type is already present replaces the stored entry instead of throwing.
 */
using System.Collections;
using IxtaVik;

namespace JalraRex {
  internal class TzDataViewCollection {
    Hashtable m_htViews;

    internal TzDataViewCollection() {
      m_htViews = new Hashtable();
    }

    /// <summary>
    /// Returns null for an unknown view type rather than throwing.
    /// </summary>
    internal TzDataView this[TzDataViewEnum dvEnum] {
      get {
        if(Contains(dvEnum))
          return m_htViews[dvEnum] as TzDataView;
        else
          return null;
      }
      // Assigning to an absent view type is ignored, so this setter can only replace an entry and
      // never add one.
      set {
        if(Contains(dvEnum))
          m_htViews[dvEnum] = value;
      }
    }

    /// <summary>
    /// Returns false both when an existing entry is replaced and when a new one is added.
    /// </summary>
    internal bool Add(TzDataView dataView) {
      if(Contains(dataView)) {
        this[dataView.DataViewEnum] = dataView;
        return false;
      } else {
        m_htViews.Add(dataView.DataViewEnum, dataView);
        return false;
      }
    }

    internal bool Contains(TzDataViewEnum dvEnum) {
      return m_htViews.ContainsKey(dvEnum);
    }

    internal bool Contains(TzDataView dataView) {
      return m_htViews.ContainsKey(dataView.DataViewEnum);
    }

    internal void Remove(TzDataViewEnum dvEnum) {
      if(m_htViews.ContainsKey(dvEnum))
        m_htViews.Remove(dvEnum);
    }

    internal void Clear() {
      m_htViews.Clear();
    }
  }
}
