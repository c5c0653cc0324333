/*
 * Internal group with an id, a name and a list of Empresa. Both constructors create an empty list,
 * so empresas is never null right after construction.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.Objects
{
    class Grupo
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public List<Empresa> empresas { get; set; }

        public Grupo()
        {
            empresas = new List<Empresa>();
        }

        public Grupo(string nombre)
        {
            this.nombre = nombre;
            empresas = new List<Empresa>();
        }

        public override bool Equals(object obj)
        {
            // Only id and nombre count, so two groups with different company lists are equal; the
            // hash uses the same two fields.
            var other = obj as Grupo;
            return other != null &&
                   id == other.id &&
                   nombre == other.nombre;
        }

        public override int GetHashCode()
        {
            int hashCode = 427873792;
            hashCode = hashCode * -1521134295 + id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(nombre);
            return hashCode;
        }

        public override string ToString()
        {
            // The text form is just the name, which is null when unset.
            return nombre;
        }
    }
}
