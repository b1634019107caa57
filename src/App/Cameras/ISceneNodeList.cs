/*
 * Keeps scene objects keyed by their Id and sets each added object's Parent to the owning object.
 * Additions and removals are reported through two internal events. Add and Clear both go through
 * Remove, so every removal raises ItemRemoved, and adding an object whose Id is already present
 * replaces the old entry. The XML methods write each object with a SceneObject serializer and read
 * SceneObject elements back in through Add.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using MileNia.GaltaRa;
namespace App.Cameras
{
	public sealed class ISceneNodeList:IEnumerable<SceneObject>,ICollection<SceneObject>,IEnumerable,IXmlSerializable
	{
        private readonly SceneObject owner;

        internal Dictionary<string, SceneObject> items = new Dictionary<string, SceneObject>();

        public ISceneNodeList()
		{
		}

        internal ISceneNodeList(SceneObject owner)
		{
            this.owner = owner;
		}

        public SceneObject this[string id]
		{
			get
			{
				// A missing id yields null instead of throwing, and Remove and RemoveById use that
				// null to report false.
				if (this.items.ContainsKey(id))
				{
					return this.items[id];
				}
				return null;
			}
		}

        public void AddUntyped(object item)
		{
            this.Add(item as SceneObject);
		}

        public void Add(SceneObject item)
		{
            // Removing first lets an object replace one with the same Id, raising ItemRemoved for
            // the old entry before ItemAdded fires; without it Dictionary.Add would throw on the
            // duplicate key.
            this.Remove(item);
            if (this.ItemAdded != null)
            {
                this.ItemAdded(this.owner, item);
            }
            item.Parent = this.owner;
            this.items.Add(item.Id, item);
		}

		public void Clear()
		{
			// Iterates a copy because Remove changes the dictionary, and changing it during
			// enumeration would throw.
			foreach (SceneObject item in new List<SceneObject>(this.items.Values))
				this.Remove(item);
			this.items.Clear();
		}

        public bool Contains(SceneObject item)
		{
			return this.items.ContainsKey(item.Id);
		}

        public void CopyTo(SceneObject[] array, int arrayIndex)
		{
			this.items.Values.CopyTo(array, arrayIndex);
		}

        public bool Remove(SceneObject item)
		{
			// Matching is by Id only, so the stored object, which may not be item itself, is the
			// one removed and reported.
			SceneObject existing = this[item.Id];
			if (existing == null)
			{
				return false;
			}
			this.items.Remove(item.Id);
            if (this.ItemRemoved != null)
            {
                this.ItemRemoved(this.owner, existing);
            }
            return true;
		}

		public bool RemoveById(string id)
		{
			SceneObject existing = this[id];
			if (existing == null)
			{
				return false;
			}
			return this.Remove(existing);
		}

		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

        IEnumerator<SceneObject> IEnumerable<SceneObject>.GetEnumerator()
		{
            return this.items.Values.GetEnumerator();
		}

		public IEnumerator GetEnumerator()
		{
            return ((IEnumerable<SceneObject>)this).GetEnumerator();
		}

        internal event ItemEventHandler ItemAdded;

        internal event ItemEventHandler ItemRemoved;

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// The empty-element flag is read before Read moves past the start tag, so a
			// self-closing element returns without looking for an end tag.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.Read();
			if (isEmptyElement)
			{
				return;
			}
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(SceneObject));
			while (reader.MoveToContent() == XmlNodeType.Element)
			{
				if (reader.LocalName == "SceneObject")
				{
                    this.AddUntyped(xmlSerializer.Deserialize(reader));
				}
				else
				{
					// Unknown child elements are skipped whole, so the loop reaches the next
					// element or the end tag.
					reader.Skip();
				}
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(SceneObject));
			// Only the child elements are written here; under IXmlSerializable the caller writes
			// the enclosing element.
			using (Dictionary<string, SceneObject>.Enumerator enumerator = this.items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					xmlSerializer.Serialize(writer, enumerator.Current.Value);
				}
			}
		}

        internal delegate void ItemEventHandler(SceneObject sender, SceneObject obj);

        internal delegate void ItemChangedHandler(SceneObject sender, SceneObject obj);
	}
}
