using System;
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// Datenobjekt für IODD-Suche, inkl. IPAdresse, ApplicationSpecificName, Mastertyp
    /// </summary>
    public class DeviceSearchExtendedDto
    {
        /// <summary>
        /// Verwendeter Mastertyp von ZENNETRA.
        /// Gateway seit FW 1.8
        /// </summary>
        public enum MASTER_IOLINK { USB, BasicGateway, Child, Unknown };

        #region Public Members

        /// <summary>
        /// Daten des erkannten Ger?tetyps anhand ProductId
        /// </summary>
        public IoddDeviceInfoDto Device;

        /// <summary>
        /// Application Specific Name, wenn Parameter unterstützt wird
        /// </summary>
        public string ApplicationSpecificNameParameterValue;

        /// <summary>
        /// IP-Adresse des Gerätes im Sinne von IP-Ethernet-Link
        /// </summary>
        public string IPaddress;

        /// <summary>
        /// Hardware-Adresse des Gerätes im Sinne von IP-Ethernet-Link
        /// </summary>
        public string MACaddress;

        /// <summary>
        /// Verwendeter Mastertyp von ZENNETRA, Basic oder Standard
        /// </summary>
        public MASTER_IOLINK MasterIoLink;

        /// <summary>
        /// Eindeutige ID des Ger?tes (muss beim Bearbeiten auch angegeben werden)
        /// </summary>
        public string UniqueId;

        /// <summary>
        /// IO-Link-Port am Gateway/Mis
        /// </summary>
        public string SubPort;

        /// <summary>
        /// Interner IO-Link Ger?te-Baum, wenn Ger?t als Master fungiert
        /// </summary>
        public List<DeviceSearchExtendedDto> SubDevices;

        /// <summary>
        /// gesetzt, wenn Ger?t als Kindknoten fungiert
        /// </summary>
        public string ParentUniqueId;

        /// <summary>
        /// ID, die in Logic5 die Objekte besitzen (Spalte LayoutObjectIdent) 
        /// </summary>
        public int LayoutObjectIdent;

        /// <summary>
        /// Name, die in Logic5 die Objekte besitzen (Spalte LayoutObjectIdent) 
        /// </summary>
        public string LayoutObjectName;

        /// <summary>
        /// Gerätespezifische Parameter der Oberfläche zuordnen
        /// </summary>
        public List<DeviceParameterEditEntryDto> DeviceParameters;

        #endregion

        public DeviceSearchExtendedDto ()
        {
            this.MasterIoLink = MASTER_IOLINK.Unknown;
            this.SubDevices = new List<DeviceSearchExtendedDto> ();
            this.DeviceParameters = new List<DeviceParameterEditEntryDto> ();
        }

        /// <summary>
        /// initialize with error
        /// </summary>
        /// <param name="e"></param>
        /// <param name="uniqueId"></param>
        public DeviceSearchExtendedDto ( ZennetraDefaultException e, string uniqueId)
            : this ()
        {
            this.UniqueId = uniqueId;
            this.ExceptionOfExecution = new OperationError ( e.Code, e.Message);
        }

        /// <summary>
        /// Liefert den OperationError des letztendlichen Auslösegrundes dieser Instanz. 
        /// Falls es keine solche gibt, wird null zurückgeliefert.
        /// </summary>
        public OperationError ExceptionOfExecution { get; set; }

        /// <summary>
        /// IO-Link-Master USB-Ausführung oder Standard
        /// </summary>
        /// <returns></returns>
        public bool IsMasterUSBLocal ()
        {
            return (this.MasterIoLink == MASTER_IOLINK.USB);
        }

        /// <summary>
        /// IO-Link-Master als Gateway
        /// </summary>
        /// <returns></returns>
        public bool IsMasterGateway ()
        {
            return (this.MasterIoLink == MASTER_IOLINK.BasicGateway);
        }

        /// <summary>
        /// Das Ger?t wird von einem IO-Link-Master bedient (ist aber kein Master)
        /// </summary>
        /// <returns></returns>
        public bool IsGatewayChild ()
        {
            return (this.MasterIoLink == MASTER_IOLINK.Child);
        }

        /// <summary>
        /// If Device is a IO-Link master with child nodes
        /// </summary>
        /// <returns></returns>
        public bool HasSubDevices ()
        {
            if (SubDevices != null && SubDevices.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ist das Ger?t Kind-Knoten?
        /// </summary>
        /// <returns></returns>
        public bool IsSubDevice ()
        {
            return (!string.IsNullOrEmpty ( this.ParentUniqueId ));
        }

        /// <summary>
        /// Ein DeviceSearchExtendedDto ist vorhanden, wenn die beiden Member Device und DeviceId nicht null sind, andernfalls ist 
        /// ein DeviceSearchExtendedDto als nicht vorhanden zu interpretieren (z.B. nichts gefunden)
        /// </summary>
        /// <returns>returns true, if everything is ok</returns>
        public bool ContainsDevice ()
        {
            return (this.Device != null && !String.IsNullOrEmpty ( this.Device.VendorId ) && !String.IsNullOrEmpty ( this.Device.DeviceId ));
        }

        /// <summary>
        /// Additional information from source is migrated to the current DeviceSearchExtendedDto-instance
        /// </summary>
        /// <param name="source">The source contains the additional information.</param>
        public void AssignAdditionalInfosFromDto ( DeviceSearchExtendedDto source )
        {
            this.LayoutObjectName = source.LayoutObjectName;
            this.LayoutObjectIdent = source.LayoutObjectIdent;

            if (this.SubDevices.Count == source.SubDevices.Count)
            {
                for (int i = 0; i < this.SubDevices.Count; i++)
                {
                    this.SubDevices[i].AssignAdditionalInfosFromDto ( source.SubDevices[i] );
                }
            }
        }

        /// <summary>
        /// For shallow cloning of this object 
        /// </summary>
        /// <returns>shallow clone of this instance</returns>
        public object Clone ()
        {
            return this.MemberwiseClone ();
        }
    }
}
