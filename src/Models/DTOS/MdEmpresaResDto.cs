/*
 * Company entry as returned in a response: id, RFC, company name, group name and an actualizado
 * flag. The class has no access modifier, so it is internal to its assembly. Equality and hashing
 * both use all five fields, so two entries that differ only in the group name or in the flag are
 * distinct.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    class MdEmpresaResDto
    {
        public int idEmpresa { get; set; }
        public string rfc { get; set; }
        public string nombreEmpresa { get; set; }
        public string nombreGrupo { get; set; }
        public bool actualizado { get; set; }

        public MdEmpresaResDto() { }
        public MdEmpresaResDto(int idEmpresa, string rfc, string nombreEmpresa, string nombreGrupo, bool actualizado)
        {
            this.idEmpresa = idEmpresa;
            this.rfc = rfc;
            this.nombreEmpresa = nombreEmpresa;
            this.nombreGrupo = nombreGrupo;
            this.actualizado = actualizado;
        }

        public override bool Equals(object obj)
        {
            // A null or foreign-typed argument gives false; string fields use ordinal,
            // case-sensitive ==, so a name that differs only in letter case makes the entries
            // unequal.
            var other = obj as MdEmpresaResDto;
            return other != null &&
                   idEmpresa == other.idEmpresa &&
                   rfc == other.rfc &&
                   nombreEmpresa == other.nombreEmpresa &&
                   nombreGrupo == other.nombreGrupo &&
                   actualizado == other.actualizado;
        }

        public override int GetHashCode()
        {
            // Covers the same five fields as Equals. Null strings contribute 0, and overflow wraps
            // in the default unchecked context.
            int hashCode = -200500167;
            hashCode = hashCode * -1521134295 + idEmpresa.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(rfc);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(nombreEmpresa);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(nombreGrupo);
            hashCode = hashCode * -1521134295 + actualizado.GetHashCode();
            return hashCode;
        }
    }
}
