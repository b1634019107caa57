/*
 * Keeps a flat, Id-keyed index of scene objects and every satellite nested under them, so lookup,
 * selection and enumeration see whole trees at once. Add walks each tree and subscribes to every
 * node's satellite and property events, so later additions, removals and edits inside a tree flow
 * back through Add, Remove and OnPropertyChanged. Structural and property changes set IsDirty, and
 * enumeration rebuilds its sorted snapshot only then. Changes raise the internal Changed event,
 * and a graphics device, when set, loads content for objects as they arrive or change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using MileNia.GaltaRa;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace App.Cameras
{
    public sealed class SceneObjectCollection 
        : IEnumerable<SceneObject>, ICollection<SceneObject>, IXmlSerializable
    {

        private GraphicsDevice _device;
        /// <summary>
        /// Sorted snapshot of the dictionary's values handed out by the enumerator; rebuilt only
        /// while IsDirty is set.
        /// </summary>
        private List<SceneObject> _cache = new List<SceneObject>();
        /// <summary>
        /// Holds roots and satellites alike, so Count includes nested objects.
        /// </summary>
        private Dictionary<string, SceneObject> _dict = new Dictionary<string, SceneObject>();
        private bool _isDirty = false;

        internal delegate void ChangedCallback();
        internal event ChangedCallback Changed;

        public delegate void SelectionChangedHandler(SceneObject obj);
        public event SelectionChangedHandler SelectionChanged;
        

        /// <summary>
        /// Starting dirty makes the first enumeration build the sorted snapshot.
        /// </summary>
        public SceneObjectCollection()
        {
            IsDirty = true;
        }

        internal SceneObjectCollection(GraphicsDevice device)
        {
            IsDirty = true;
            _device = device;
        }

        [XmlIgnore]
        public GraphicsDevice Device 
        {
            get
            {
                return _device;
            }
            set
            {
                // Every object already held, satellites included, gets its content loaded with the
                // new device.
                _device = value;
                foreach (var kvp in _dict)
                    kvp.Value.LoadContent(_device);

                NotifyChanged();
            }
        }

        [XmlIgnore]
        public bool IsDirty 
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        public SceneObject this[string id]
        {
            get
            {
                // An unknown Id yields null instead of throwing; Add and RemoveById depend on
                // that.
                if (_dict.ContainsKey(id))
                    return _dict[id];

                return null;
            }
        }

        public void AddUntyped(object item)
        {
            Add(item as SceneObject);
        }

        public void Add(SceneObject item)
        {
            if (item == null)
                return;

            IsDirty = true;

            // Dictionary.Add throws on a duplicate key, so an entry sharing the root's Id is
            // removed before the tree is indexed.
            if (this[item.Id] != null) Remove(item);

            // Depth-first walk with an explicit stack: each popped object is indexed and wired to
            // this collection, then its satellites are pushed, so a root with two satellites ends
            // as three entries.
            Stack<SceneObject> stack = new Stack<SceneObject>();
            stack.Push(item);

            while (stack.Count > 0)
            {
                SceneObject obj = stack.Pop();

                if (_device != null)
                    obj.LoadContent(_device);

                _dict.Add(obj.Id, obj);
                obj.Satellites.ItemAdded += OnAdded;
                obj.Satellites.ItemRemoved += OnRemoved;
                obj.PropertyChanged += OnPropertyChanged;

                foreach (SceneObject s in obj.Satellites)
                    stack.Push(s);
            }

            NotifyChanged();
        }

        /// <summary>
        /// Raised by a tracked object; prepareAgain asks for its content to be rebuilt, while the
        /// snapshot is marked stale in every case.
        /// </summary>
        private void OnPropertyChanged(SceneObject sender, bool prepareAgain)
        {
            if (_device != null && prepareAgain)
                sender.LoadContent(_device);

            IsDirty = true;

            NotifyChanged();
        }

        private void NotifyChanged()
        {
            if (Changed != null)
                Changed();
        }

        public void Clear()
        {
            // Handlers are detached before the dictionary is emptied so removed objects no longer
            // call back into this collection.
            foreach (SceneObject obj in _dict.Values)
            {
                obj.Satellites.ItemAdded -= OnAdded;
                obj.Satellites.ItemRemoved -= OnRemoved;
                obj.PropertyChanged -= OnPropertyChanged;
            }
            _dict.Clear();
            _cache.Clear();

            NotifyChanged();
        }

        public bool Contains(SceneObject item)
        {
            return _dict.ContainsKey(item.Id);
        }

        public void CopyTo(SceneObject[] array, int arrayIndex)
        {
            _dict.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(SceneObject item)
        {
            if (item == null || !Contains(item))
                return false;

            IsDirty = true;

            SceneObject parent = (SceneObject)item.Parent;

            // For a satellite still listed under its parent, only the parent link is cut here;
            // _dict and the handlers change only if the parent's ItemRemoved event, which Add
            // routed to OnRemoved, calls back into Remove.
            if(parent != null && parent.Satellites.Contains(item))
            {
                parent.Satellites.Remove(item);                
            }
            else
            {
                // A root, or an object its parent no longer lists, is unindexed together with all
                // its satellites, each one unsubscribed.
                Stack<SceneObject> stack = new Stack<SceneObject>();
                stack.Push(item);

                while (stack.Count > 0)
                {
                    SceneObject obj = stack.Pop();
                    _dict.Remove(obj.Id);
                    obj.Satellites.ItemAdded -= OnAdded;
                    obj.Satellites.ItemRemoved -= OnRemoved;
                    obj.PropertyChanged -= OnPropertyChanged;
                    
                    foreach (SceneObject o in obj.Satellites)
                        stack.Push(o);                    
                }
            }

            NotifyChanged();

            return true;
        }

        public bool RemoveById(String id)
        {
            SceneObject item = this[id];

            if (item == null)
                return false;

            return Remove(item);
        }

        public int Count
        {
            get { return _dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #region IEnumerable<SceneObject> Members

        IEnumerator<SceneObject> IEnumerable<SceneObject>.GetEnumerator()
        {
            // Rebuilt only after a change, using SceneObject's default comparison; enumerations
            // without changes in between reuse the same list.
            if (IsDirty)
            {
                _cache = _dict.Values.ToList();

                _cache.Sort();

                IsDirty = false;
            }

            return _cache.GetEnumerator();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return (this as IEnumerable<SceneObject>).GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Satellite removals and additions inside a tracked tree come back through Remove and Add,
        /// keeping the flat index in step with the tree.
        /// </summary>
        private void OnRemoved(SceneObject sender, SceneObject item)
        {
            Remove(item);
        }

        private void OnAdded(SceneObject sender, SceneObject item)
        {
            Add(item);
        }

        public List<SceneObject> GetSelectedObjects()
        {
            return _dict.Where(c=>c.Value.IsSelected).Select(c=>c.Value).ToList();
        }

        public void SetSelected(SceneObject so, bool v)
        {
            // Non-selectable objects are left alone; for others the events fire only when the flag
            // actually flips.
            if(so.IsSelectable==false)
                return;

            if (so.Selected != v)
            {
                so.Selected = v;

                if(SelectionChanged!=null)
                    SelectionChanged(so);

                NotifyChanged();
            }  
        }

        public void SetSelectableSelected(bool v)
        {
            // Sets the flag without comparing old values, then raises SelectionChanged once with
            // null instead of a specific object.
            foreach (var kvp in _dict.Where(c => c.Value.IsSelectable))
            {
                kvp.Value.Selected = v;
            }

            if(SelectionChanged!=null)
                SelectionChanged(null);

            NotifyChanged();
        }

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty element has no end tag, so after stepping past its start tag the method
            // returns early.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            XmlSerializer ds = new XmlSerializer(typeof(SceneObject));

            // Each SceneObject child is deserialized and added, which also indexes its satellites;
            // other elements are skipped so the loop keeps moving.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == "SceneObject")
                {
                    AddUntyped(ds.Deserialize(reader));                    
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer ds = new XmlSerializer(typeof(SceneObject));

            foreach (var kvp in _dict)
            {
                SceneObject s = kvp.Value;

                // Objects with a Parent are skipped, so only roots are written directly.
                if (s.Parent != null)
                    continue;

                ds.Serialize(writer, s);
            }
        }
    }
}
