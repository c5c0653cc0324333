/*
 * Value and description pair with value equality over both; its text form is the description.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.Objects
{
    public class ItemOpcion
    {
        private string value;
        private string descripcion;

        public ItemOpcion() { }

        public ItemOpcion(string value, string descripcion)
        {
            Value = value;
            Descripcion = descripcion;
        }

        /// <summary>
        /// The field is itself named value: the getter returns the field, and the setter needs
        /// this.value to tell the field apart from the implicit value parameter.
        /// </summary>
        public string Value { get => value; set => this.value = value; }
        public string Descripcion { get => descripcion; set => descripcion = value; }

        public override bool Equals(object obj)
        {
            var other = obj as ItemOpcion;
            return other != null &&
                   Value == other.Value &&
                   Descripcion == other.Descripcion;
        }

        public override int GetHashCode()
        {
            int hashCode = -33702700;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Descripcion);
            return hashCode;
        }

        public override string ToString()
        {
            // Returns Descripcion alone, so anything that shows the object through its text shows
            // the description and not Value.
            return Descripcion;
        }
    }
}
