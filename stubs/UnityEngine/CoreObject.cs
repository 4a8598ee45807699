// Stand-in for Unity's UnityEngine.Object: the base of every object the engine owns (plain, no native side).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        private string objectName = "";
        internal bool destroyed;
        private static int nextId = 1;
        private int id = nextId++;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID() { return id; }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(other, null) || o != null || other is Object) return this == o;
            return false;
        }

        public override int GetHashCode() { return id; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>Copy of an asset (Material, Texture2D ...). GameObjects and components are copied by Instantiate.</summary>
        internal virtual Object Clone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.id = nextId++;
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            return Engine.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Instantiate(original, null);
        }

        /// <summary>
        /// Unity's Instantiate overloads that take a position and rotation are absent from this
        /// stub.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Engine.Instantiate(original, parent);
        }

        /// <summary>
        /// Unity also has Destroy(obj, t) with a delay in seconds, but this stub offers only the
        /// one-argument form.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj, false);
        }
    }
}
