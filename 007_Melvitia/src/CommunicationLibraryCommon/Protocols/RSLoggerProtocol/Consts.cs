/*
 * Constants for the RS logger protocol: response status codes, command codes, EEPROM geometry and
 * the expected payload length of each command's response. The status lists let a caller check
 * whether a code is known and whether it signals failure. RESPONSES_DATA_LENGTHS is keyed by
 * command code.
 */
using System;
using System.Collections.Generic;

namespace Melvitia.CommunicationLibraryCommon.Protocols.RSLoggerProtocol
{
    public class Consts
    {
        public const int REQUEST_TOTAL_LENGTH = 5;
        public const byte STATUS_SUCCESSFUL = 0x00;
        public const byte STATUS_ERASING_EEPROM = 0x01;
        public const byte STATUS_CHECKSUM_ERROR = 0x02;
        public const byte STATUS_NOT_IMPLEMENTED = 0x03;
        public const byte STATUS_COMMAND_ERROR = 0x04;
        public const byte CMD_CODE_NOT_FINISHED = 0x00;
        public const byte CMD_CODE_READ_RTC_REGS = 0x01;
        public const byte CMD_CODE_SET_RTC_REG = 0x02;
        public const byte CMD_CODE_READ_EEPROM = 0x03;
        public const byte CMD_CODE_WRITE_EEPROM_USER = 0x04;
        public const byte CMD_CODE_WRITE_EEPROM_SERVIS = 0x05;
        public const byte CMD_CODE_ERASE_DATA_EEPROM = 0x06;
        public const byte CMD_CODE_READ_STAT_WORD = 0x07;
        public const byte CMD_CODE_READ_REC_POINT = 0x08;
        public const byte CMD_CODE_READ_FIRM_VER = 0x09;
        public const byte CMD_CODE_READ_ADC = 0x0A; // 10
        public const byte CMD_CODE_DEVICE_RESET = 0x0B; // 11        
        public const byte CMD_CODE_ALARMS_OR_COUNTER_RESET = 0x0C; // 12
        public const byte CMD_CODE_MIN_MAX_RESET = 0x0D; // 13
        public const byte CMD_CODE_CHANGE_BATTERY = 0x0E; // 14
        public const byte CMD_CODE_READ_MIN_MAX = 0x0F; // 15

        public const byte DEF_REQ_BYTEN_VAL = 0xFF;
        /// <summary>
        /// Each of these equals the matching block length minus one: 256 − 1 = 0xFF and 128 − 1 =
        /// 0x7F.
        /// </summary>
        public const byte READ_EE_BYTE3_256MODE = 0xFF;
        public const byte READ_EE_BYTE3_128MODE = 0x7F;

        public const int EEPROM_256MODE_BLOCK_LENGTH = 256;
        public const int EEPROM_128MODE_BLOCK_LENGTH = 128;
        public const int EEPROM_256MODE_SERVICE_AREA_BLOCK_CNT = 2;
        /// <summary>
        /// With 256-byte blocks, the service area is 2 × 256 = 512 bytes, base data is 126 × 256 =
        /// 32256 bytes and extended data is 254 × 256 = 65024 bytes, matching the LENGTH constants
        /// below. Service plus base fills 128 blocks (32768 bytes), and service plus extended fills
        /// 256 blocks (65536 bytes).
        /// </summary>
        public const int EEPROM_256MODE_BASE_MEM_DATA_BLOCK_CNT = 126;
        public const int EEPROM_256MODE_EXTENDED_MEM_DATA_BLOCK_CNT = 254;
        public const int EEPROM_SERVICE_AREA_LENGTH = 512;
        public const int EEPROM_BASE_MEM_LENGTH = 32256;
        public const int EEPROM_EXTENDED_MEM_LENGTH = 65024;
        public const byte BATERRY_EXCHANGE_NOM_CAP = 182;
        public const byte BATERRY_EXCHANGE_LIFE_MSB = 182;
        public const byte BATERRY_EXCHANGE_LIFE_MID = 182;
        public const byte BATERRY_EXCHANGE_LIFE_LSB = 74;

        /// <summary>
        /// ALL_STATUSES lists every known code from 0x00 to 0x04. ERR_STATUSES leaves out
        /// STATUS_SUCCESSFUL and STATUS_ERASING_EEPROM, so erasing is not counted as an error.
        /// </summary>
        public static readonly List<int> ALL_STATUSES = new List<int> { STATUS_SUCCESSFUL, STATUS_ERASING_EEPROM, STATUS_CHECKSUM_ERROR, STATUS_NOT_IMPLEMENTED, STATUS_COMMAND_ERROR };
        public static readonly List<int> ERR_STATUSES = new List<int> { STATUS_CHECKSUM_ERROR, STATUS_NOT_IMPLEMENTED, STATUS_COMMAND_ERROR };

        /// <summary>
        /// Every command code from 0x00 to 0x0F has an entry, and the indexer throws
        /// KeyNotFoundException for any code above that. Only CMD_CODE_READ_EEPROM is sized by the
        /// 256-mode block, and CMD_CODE_READ_RTC_REGS uses the shared 16-byte RTC length.
        /// </summary>
        public static readonly Dictionary<Byte, int> RESPONSES_DATA_LENGTHS = new Dictionary<byte, int>
        {
            { CMD_CODE_NOT_FINISHED, 0 },
            { CMD_CODE_READ_RTC_REGS, Protocols.Consts.READ_RTC_DATA_LEN },
            { CMD_CODE_SET_RTC_REG, 0 },
            { CMD_CODE_READ_EEPROM, EEPROM_256MODE_BLOCK_LENGTH },
            { CMD_CODE_WRITE_EEPROM_USER, 0 },
            { CMD_CODE_WRITE_EEPROM_SERVIS, 0 },
            { CMD_CODE_ERASE_DATA_EEPROM, 0 },
            { CMD_CODE_READ_STAT_WORD, 2 },
            { CMD_CODE_READ_REC_POINT, 2 },
            { CMD_CODE_READ_FIRM_VER, 2 },
            { CMD_CODE_READ_ADC, 10 },
            { CMD_CODE_DEVICE_RESET, 0 },
            { CMD_CODE_ALARMS_OR_COUNTER_RESET, 0 },
            { CMD_CODE_MIN_MAX_RESET, 0 },
            { CMD_CODE_CHANGE_BATTERY, 0 },
            { CMD_CODE_READ_MIN_MAX, 8 },
        };
    }
}
