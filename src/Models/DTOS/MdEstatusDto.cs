/*
 * Verification status of one uuid: existe and estado flags, plus verificado and msg. With the
 * parameterless constructor, verificado starts as true and msg starts with a fixed message.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdEstatusDto
    {
        public string uuid { get; set; }
        public bool existe { get; set; }
        public bool estado { get; set; }
        public bool verificado { get; set; } = true;
        public string msg { get; set; } = "Verificado con el servidor";

        public MdEstatusDto() { }
        /// <summary>
        /// Every field is overwritten here, so the defaults above apply only when the parameterless
        /// constructor is used.
        /// </summary>
        public MdEstatusDto(string uuid, bool existe, bool estado, bool verificado, string msg)
        {
            this.uuid = uuid;
            this.existe = existe;
            this.estado = estado;
            this.verificado = verificado;
            this.msg = msg;
        }

        public override bool Equals(object obj)
        {
            // msg takes part in the comparison, so two statuses that match in every flag but carry
            // different message text are unequal.
            var other = obj as MdEstatusDto;
            return other != null &&
                   uuid == other.uuid &&
                   existe == other.existe &&
                   estado == other.estado &&
                   verificado == other.verificado &&
                   msg == other.msg;
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields as Equals, msg included, which keeps equal statuses on
            // equal hash codes.
            int hashCode = -1362659317;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(uuid);
            hashCode = hashCode * -1521134295 + existe.GetHashCode();
            hashCode = hashCode * -1521134295 + estado.GetHashCode();
            hashCode = hashCode * -1521134295 + verificado.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(msg);
            return hashCode;
        }
    }
}
