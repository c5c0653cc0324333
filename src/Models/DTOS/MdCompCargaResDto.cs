/*
 * Result of one upload item keyed by uuid, with completado and nuevo flags and a message. Equality
 * and hashing cover all four fields.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdCompCargaResDto
    {
        public string uuid { get; set; }
        public bool completado { get; set; }
        public bool nuevo { get; set; }
        public string msg { get; set; }
        public MdCompCargaResDto()
        {
            completado = false;
            nuevo = false;
        }

        public MdCompCargaResDto(string uuid, bool completado, bool nuevo, string msg)
        {
            this.uuid = uuid;
            this.completado = completado;
            this.nuevo = nuevo;
            this.msg = msg;
        }

        /// <summary>
        /// Shortcut for a failed item: completado and nuevo are both forced to false, so only uuid
        /// and msg vary.
        /// </summary>
        public MdCompCargaResDto(string uuid, string msg)
        {
            this.uuid = uuid;
            this.completado = false;
            this.nuevo = false;
            this.msg = msg;
        }

        /// <summary>
        /// Any argument that is not a MdCompCargaResDto makes as yield null and the result false.
        /// Strings compare with ==, which is ordinal and case-sensitive, and a null uuid equals
        /// only another null uuid.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MdCompCargaResDto;
            return other != null &&
                   uuid == other.uuid &&
                   completado == other.completado &&
                   nuevo == other.nuevo &&
                   msg == other.msg;
        }

        public override int GetHashCode()
        {
            // Uses the same four fields as Equals, so equal results always hash alike. Null
            // strings hash to 0 through EqualityComparer<string>.Default, and the products wrap on
            // overflow in the default unchecked context.
            int hashCode = 766830151;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(uuid);
            hashCode = hashCode * -1521134295 + completado.GetHashCode();
            hashCode = hashCode * -1521134295 + nuevo.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(msg);
            return hashCode;
        }
    }
}
