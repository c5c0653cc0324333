/*
 * Internal login response with an ok flag, the user name and a message, compared and hashed field
 * by field.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    class MdLoginResDto
    {
        public bool ok { get; set; }
        public string nombreUsuario { get; set; }
        public string msg { get; set; }

        public MdLoginResDto() { }
        public MdLoginResDto(bool ok, string nombreUsuario, string msg)
        {
            this.ok = ok;
            this.nombreUsuario = nombreUsuario;
            this.msg = msg;
        }

        public override bool Equals(object obj)
        {
            // A null or foreign-typed argument gives false; otherwise ok, nombreUsuario and msg
            // must all match, with strings compared ordinally.
            var other = obj as MdLoginResDto;
            return other != null &&
                   ok == other.ok &&
                   nombreUsuario == other.nombreUsuario &&
                   msg == other.msg;
        }

        public override int GetHashCode()
        {
            // Same three fields as Equals; a null name or message contributes 0 to the hash.
            int hashCode = -1886709519;
            hashCode = hashCode * -1521134295 + ok.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(nombreUsuario);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(msg);
            return hashCode;
        }
    }
}
