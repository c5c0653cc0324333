/*
 * One comprobante record: descriptive fields, cancellation details and workflow flags (nuevo,
 * actualizar, descargado, sincronizado, conError, verificado) plus a message. Info turns a record
 * into an ordered array of display strings, choosing which party to show and formatting dates
 * through Utils.Utils.FormatearFecha. Equals and GetHashCode give value semantics over the
 * descriptive fields and four of the flags. Every member is settable, so a record's equality and
 * hash change whenever those fields do.
 */
using ModuloDescargas.Utils;
using System;
using System.Collections.Generic;

namespace ModuloDescargas.Models.Objects
{
    public class Comprobante
    {
        public string xmlUrl { get; set; }
        public string folioFiscal { get; set; }
        public string rfcEmisor { get; set; }
        public string nombreEmisor { get; set; }
        public string rfcReceptor { get; set; }
        public string nombreReceptor { get; set; }
        public DateTime? fechaEmision { get; set; }
        public DateTime? fechaCertificacion { get; set; }
        public string pac { get; set; }
        /// <summary>
        /// total is kept as text, so Equals compares strings: "10.0" and "10.00" count as different
        /// totals.
        /// </summary>
        public string total { get; set; }
        public string efectoComprobante { get; set; }
        public string estatusCancelacion { get; set; }
        public string estatusProcesoCancelacion { get; set; }
        public DateTime? fechaProcesoCancelacion { get; set; }
        public DateTime? fechaSolicitudCancelacion { get; set; }
        public string rfcCuentaTerceros { get; set; }
        public string motivo { get; set; }
        public string FolioSustitucion { get; set; }
        /// <summary>
        /// vigente drives the status text in Info: true gives "Vigente" and false gives
        /// "Cancelado".
        /// </summary>
        public bool vigente { get; set; }
        /// <summary>
        /// Chooses which party Info shows: true picks rfcReceptor and nombreReceptor, and false
        /// picks rfcEmisor and nombreEmisor.
        /// </summary>
        public bool emitidoRecibido { get; set; }
        public string xmlPath { get; set; }
        public bool nuevo { get; set; }
        public bool actualizar { get; set; }
        public bool descargado { get; set; }
        public bool sincronizado { get; set; }
        public bool conError { get; set; }
        public bool verificado { get; set; }
        public string msg { get; set; }

        /// <summary>
        /// Builds a fresh 17-element array on every read, in a fixed order. The first slot is
        /// always an empty string, and the four dates pass through Utils.Utils.FormatearFecha.
        /// Inserting, removing or reordering an entry shifts the position of every entry after it.
        /// </summary>
        public string[] Info
        {
            get
            {
                return new string[]
                {
                "",
                folioFiscal,
                emitidoRecibido ? rfcReceptor : rfcEmisor,
                emitidoRecibido ? nombreReceptor : nombreEmisor,
                Utils.Utils.FormatearFecha(fechaEmision),
                Utils.Utils.FormatearFecha(fechaCertificacion),
                pac,
                total,
                efectoComprobante,
                estatusCancelacion ,
                vigente ? "Vigente" : "Cancelado",
                estatusProcesoCancelacion ,
                Utils.Utils.FormatearFecha(fechaProcesoCancelacion),
                Utils.Utils.FormatearFecha(fechaSolicitudCancelacion),
                rfcCuentaTerceros,
                motivo,
                FolioSustitucion,
                };
            }
        }

        /// <summary>
        /// A new record counts as new and as not yet downloaded, synchronized, marked for update,
        /// in error or verified. The other nullable dates also start as null by default.
        /// </summary>
        public Comprobante()
        {
            descargado = false;
            sincronizado = false;
            actualizar = false;
            nuevo = true;
            fechaProcesoCancelacion = null;
            conError = false;
            verificado = false;
        }

        /// <summary>
        /// Equality compares every field except conError, verificado and msg. Two rows that differ
        /// only in those three count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Strings compare with ordinal ==, and nullable dates match when both are null or both
            // hold the same value. Flipping any of nuevo, actualizar, descargado or sincronizado
            // makes a record unequal to a copy taken before the change.
            if(obj is Comprobante e &&
                   xmlUrl == e.xmlUrl &&
                   folioFiscal == e.folioFiscal &&
                   rfcEmisor == e.rfcEmisor &&
                   nombreEmisor == e.nombreEmisor &&
                   rfcReceptor == e.rfcReceptor &&
                   nombreReceptor == e.nombreReceptor &&
                   fechaEmision == e.fechaEmision &&
                   fechaCertificacion == e.fechaCertificacion &&
                   pac == e.pac &&
                   total == e.total &&
                   efectoComprobante == e.efectoComprobante &&
                   estatusCancelacion == e.estatusCancelacion &&
                   estatusProcesoCancelacion == e.estatusProcesoCancelacion &&
                   fechaProcesoCancelacion == e.fechaProcesoCancelacion &&
                   fechaSolicitudCancelacion == e.fechaSolicitudCancelacion &&
                   rfcCuentaTerceros == e.rfcCuentaTerceros &&
                   motivo == e.motivo &&
                   FolioSustitucion == e.FolioSustitucion &&
                   vigente == e.vigente &&
                   emitidoRecibido == e.emitidoRecibido &&
                   xmlPath == e.xmlPath &&
                   nuevo == e.nuevo &&
                   actualizar == e.actualizar &&
                   descargado == e.descargado &&
                   sincronizado == e.sincronizado)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes 24 of the 25 fields Equals compares, leaving out fechaSolicitudCancelacion.
            // Equal records still get equal hashes, but records that differ only in that date
            // share a hash. Changing any hashed property while the record is a key in a hash set
            // or dictionary leaves it filed under its old hash.
            int hashCode = 1209544897;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(xmlUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(folioFiscal);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(rfcEmisor);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(nombreEmisor);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(rfcReceptor);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(nombreReceptor);
            hashCode = hashCode * -1521134295 + fechaEmision.GetHashCode();
            hashCode = hashCode * -1521134295 + fechaCertificacion.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(pac);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(total);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(efectoComprobante);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(estatusCancelacion);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(estatusProcesoCancelacion);
            hashCode = hashCode * -1521134295 + fechaProcesoCancelacion.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(rfcCuentaTerceros);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(motivo);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FolioSustitucion);
            hashCode = hashCode * -1521134295 + vigente.GetHashCode();
            hashCode = hashCode * -1521134295 + emitidoRecibido.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(xmlPath);
            hashCode = hashCode * -1521134295 + nuevo.GetHashCode();
            hashCode = hashCode * -1521134295 + actualizar.GetHashCode();
            hashCode = hashCode * -1521134295 + descargado.GetHashCode();
            hashCode = hashCode * -1521134295 + sincronizado.GetHashCode();
            return hashCode;
        }
    }
}
