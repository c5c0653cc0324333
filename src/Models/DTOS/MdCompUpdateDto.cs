/*
 * Update item holding a uuid, an estado flag and an optional cancellation date. The fields are
 * readonly, so only the constructors set them, and equality covers all three.
 */
using System;
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdCompUpdateDto
    {
        /// <summary>
        /// Because these are readonly, nothing outside the constructors can change them, so an
        /// instance's hash stays fixed once it is built.
        /// </summary>
        public readonly string uuid;
        public readonly bool estado;
        public readonly DateTime? fechaCancelacion;

        public MdCompUpdateDto()
        {
            fechaCancelacion = null;
        }

        public MdCompUpdateDto(string uuid, bool estado, DateTime? fechaCancelacion)
        {
            this.uuid = uuid;
            this.estado = estado;
            this.fechaCancelacion = fechaCancelacion;
        }

        public MdCompUpdateDto(string uuid, bool estado)
        {
            this.uuid = uuid;
            this.estado = estado;
            this.fechaCancelacion = null;

        }

        public override bool Equals(object obj)
        {
            if(obj is MdCompUpdateDto e &&
                   uuid == e.uuid &&
                   estado == e.estado)
            {
                // Null handling for the date: both null counts as equal, and exactly one null (the
                // XOR) counts as unequal. The final comparison runs only when both dates hold
                // values.
                if (fechaCancelacion is null && e.fechaCancelacion is null)
                {
                    return true;
                }
                else if(fechaCancelacion is null ^  e.fechaCancelacion is null)
                {
                    return false;
                }

                return fechaCancelacion == e.fechaCancelacion;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hashCode = -991591817;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(uuid);
            hashCode = hashCode * -1521134295 + estado.GetHashCode();
            // A null DateTime? hashes to 0, so an item without a cancellation date still gets a
            // hash that agrees with Equals.
            hashCode = hashCode * -1521134295 + fechaCancelacion.GetHashCode();
            return hashCode;
        }
    }
}
