/*
 * Result for one update item: uuid, completado flag and message, with equality and hashing over
 * all three fields.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdCompUpdateResDto
    {
        public string uuid { get; set; }
        public bool completado { get; set; }
        public string msg { get; set; }
        public MdCompUpdateResDto()
        {
            completado = false;
        }

        public MdCompUpdateResDto(string uuid, bool completado, string msg)
        {
            this.uuid = uuid;
            this.completado = completado;
            this.msg = msg;
        }

        /// <summary>
        /// Failure shortcut: completado is forced to false and only uuid and msg come from the
        /// caller.
        /// </summary>
        public MdCompUpdateResDto(string uuid, string msg)
        {
            this.uuid = uuid;
            this.completado = false;
            this.msg = msg;
        }

        public override bool Equals(object obj)
        {
            // A null argument or one of another type makes as yield null and the result false;
            // strings compare ordinally.
            var other = obj as MdCompUpdateResDto;
            return other != null &&
                   uuid == other.uuid &&
                   completado == other.completado &&
                   msg == other.msg;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields Equals compares, so equal results share a hash code.
            int hashCode = 917735943;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(uuid);
            hashCode = hashCode * -1521134295 + completado.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(msg);
            return hashCode;
        }
    }
}
