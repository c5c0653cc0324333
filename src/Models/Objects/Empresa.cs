/*
 * Company with an id, a name, an RFC and an actualizado flag. It has value equality over all four
 * fields and a one-line text form.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.Objects
{
    public class Empresa
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public string rfc { get; set; }
        public bool actualizado { get; set; }

        public Empresa() { }
        public Empresa(int id, string nombre, string rfc, bool actualizado)
        {
            this.id = id;
            this.nombre = nombre;
            this.rfc = rfc;
            this.actualizado = actualizado;
        }

        public override bool Equals(object obj)
        {
            // A null or foreign-typed argument gives false. Strings compare ordinally, so the same
            // RFC in different letter case counts as a different company.
            var other = obj as Empresa;
            return other != null &&
                   id == other.id &&
                   nombre == other.nombre &&
                   rfc == other.rfc &&
                   actualizado == other.actualizado;
        }

        public override int GetHashCode()
        {
            int hashCode = 1426233660;
            hashCode = hashCode * -1521134295 + id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(nombre);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(rfc);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(actualizado);
            return hashCode;
        }

        public override string ToString()
        {
            // Joins the values with single spaces: id 7, rfc "R1" and nombre "N" give "7 R1 N". A
            // null name leaves a trailing space, since concatenation treats null as empty.
            return id + " " + rfc + " " + nombre;
        }
    }
}
