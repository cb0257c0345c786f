// The receiver types that 013 names beside Pridanor.ReceiverApi are those of Pridanor.Receiver.Common (008).
global using BlindedModeType = Pridanor.Receiver.Common.BlindedModeType;
global using ReceiverRecordType = Pridanor.Receiver.Common.ReceiverRecordType;
global using XPCParameterRecord = Pridanor.Receiver.Common.XPCParameterRecord;
