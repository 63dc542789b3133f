/*
 * Names the register IDs of another meter type as an enum, in the same style as MC603Registers.
 * Many names carry the same value in both enums, while a few use a different name for the same ID.
 * For example, RID_MBusAdrPri here is 184, which MC603Registers calls RID_MBusAdrPriModule1.
 * Members are listed alphabetically by name rather than by ID.
 */
using Keystone.Protocol.Apl;
using Keystone.Protocol;
using Keystone.Protocol.Frame;
using Keystone.Utilities.Registers;
using Keystone.Utilities;
using Keystone.Utilities.Log;
using Keystone.Protocol.Dll;

namespace Keystone.Meters
{
    //----------------------------------------------------------------------------
    //  RegisterID control information for flowIQx2xx
    //----------------------------------------------------------------------------
    
    public enum flowIQx2xxRegisters
    {

/// <summary>
/// Each value is a register ID. Because the list is sorted by name, numeric neighbours end up far
/// apart, so search by value before adding a member to avoid reusing an ID.
/// </summary>
RID_AmbientTempHighLimit   = 461,  //   465    8   sint16  v 0   33 TempAmbientHighLimit_14_1C ukalibriert
RID_AmbientTempLowLimit    = 462,  //   466
RID_ASICResetCounter       = 464,  //   468
RID_BatteryWarrantyReduction = 482,//   538
RID_BurstFlowLimit         = 460,  
RID_ButtonPressCounter     = 454,
RID_ButtonState            = 455,
RID_CapSenseValue          = 432,
RID_CheckSum1              = 154,
RID_ClearLogs              = 232,
RID_Clock                  = 1002,
RID_ConfigChangeCnt        = 222,
RID_ConfigCounter          = 341,
RID_ConfigNo1              = 153,
RID_ConfigNo2              = 168,
RID_ConfigNo3              = 228,
RID_ConfigNo4              = 368,
RID_ConfigRecRemaining     = 291,
RID_ConsumptionType        = 352,
RID_Date                   = 1003,
RID_DEK                    = 248,
RID_DispBitMap             = 255,
RID_DynamicTypeNo          = 378,
RID_EndSetup               = 272,
RID_Flow1                  = 74,
/// <summary>
/// The Day and Hour variants of the Flow1 extremes use IDs 241, 242, 439 to 446, 484 and 485. These
/// lie apart from the Month and Year IDs 123 to 141 and 383 to 388, which MC603Registers also uses.
/// </summary>
RID_Flow1Max_Day           = 241,
RID_Flow1Max_Hour          = 440,
RID_Flow1Max_Month         = 139,
RID_Flow1Max_Year          = 124,
RID_Flow1MaxClock_Day      = 484,
RID_Flow1MaxClock_Hour     = 439,
RID_Flow1MaxDate_Month     = 138,
RID_Flow1MaxDate_Year      = 123,
RID_Flow1MaxTime_Day       = 445,
RID_Flow1MaxTime_Hour      = 443,
RID_Flow1MaxTime_Month     = 387,
RID_Flow1MaxTime_Year      = 383,
RID_Flow1Min_Day           = 242,
RID_Flow1Min_Hour          = 442,
RID_Flow1Min_Month         = 141,
RID_Flow1Min_Year          = 126,
RID_Flow1MinClock_Day      = 485,
RID_Flow1MinClock_Hour     = 441,
RID_Flow1MinDate_Month     = 140,
RID_Flow1MinDate_Year      = 125,
RID_Flow1MinTime_Day       = 446,
RID_Flow1MinTime_Hour      = 444,
RID_Flow1MinTime_Month     = 388,
RID_Flow1MinTime_Year      = 384,
RID_FlowAdjustEventBits    = 503,
RID_FlowAdjustPoint1       = 487,
/// <summary>
/// Alphabetical sorting places Point10 to Point15 before Point2, but the fifteen adjustment points
/// still take consecutive IDs 487 to 501 in numeric order. RID_FlowAdjustUserID 502 and
/// RID_FlowAdjustEventBits 503 follow them.
/// </summary>
RID_FlowAdjustPoint10      = 496,
RID_FlowAdjustPoint11      = 497,
RID_FlowAdjustPoint12      = 498,
RID_FlowAdjustPoint13      = 499,
RID_FlowAdjustPoint14      = 500,
RID_FlowAdjustPoint15      = 501,
RID_FlowAdjustPoint2       = 488,
RID_FlowAdjustPoint3       = 489,
RID_FlowAdjustPoint4       = 490,
RID_FlowAdjustPoint5       = 491,
RID_FlowAdjustPoint6       = 492,
RID_FlowAdjustPoint7       = 493,
RID_FlowAdjustPoint8       = 494,
RID_FlowAdjustPoint9       = 495,
RID_FlowAdjustUserID       = 502,
/// <summary>
/// RID_GPK1 to RID_GPK4 occupy 249 to 252, and RID_UK1 to RID_UK3 sit just below at 245 to 247,
/// next to RID_DEK at 248.
/// </summary>
RID_GPK1                   = 249,
RID_GPK2                   = 250,
RID_GPK3                   = 251,
RID_GPK4                   = 252,
RID_HR                     = 1004,
RID_IncConfigChangeCnt     = 231,
RID_Info                   = 99,
RID_InfoBitsHourCounter    = 409,
RID_InfoEvent              = 113,
RID_InfoHR                 = 175,
RID_IntegrationCounter     = 343,
RID_InternalNo             = 1030,
RID_IntervalLoggerDataQuality = 338,
RID_IRTransmitCounter      = 465,
RID_LastConfigurationSource= 394,
RID_LeakVolumenLimit       = 459,
RID_LegalLock              = 237,
RID_LogCounter             = 344,
RID_LoopStop               = 273,
RID_MaxMainLoopExecutionTime=456,
/// <summary>
/// These names map to 184 and 185, the values MC603Registers gives its Module1 M-Bus address
/// registers, so lookups across both enums must compare values, not names.
/// </summary>
RID_MBusAdrPri             = 184,
RID_MBusAdrSec             = 185,
RID_MBusPriAddrOfReqInterface = 391,
RID_MBusSecAddrOfReqInterface = 392,
RID_MBusVersion            = 353,
RID_MeterMainSubType       = 404,
RID_MeterNo1               = 1010,
RID_MeterNo2               = 112,
RID_MeterType              = 1005,
RID_OperationState         = 1032,
RID_OpticalEyeStatus       = 244,
RID_PowerUpCounter         = 463,
RID_QPAvgTime              = 268,
RID_ResetCause             = 410,
RID_RFBytesInPackageAVG    = 470,
RID_RFBytesInPackageMax    = 471,
RID_RFBytesInPackageMaxCount = 472,
RID_RFPowerAVG             = 467,
RID_RFPowerMax             = 468,
RID_RFPowerMaxCount        = 469,
RID_RFStatus               = 238,
RID_RFTransmitCounter      = 466,
RID_sequenceCurrent        = 395,
RID_SerialNo               = 1001,  //B4.50 passierte ein Hack. (wurde von 114 auf 1001 geändert)
RID_SetupTimeLeft          = 282,
RID_ShipMode               = 288,
RID_SWDDownloadingPartyID  = 376,
RID_SWDOldSWRevision       = 374,
RID_SWDStatusOfOperation   = 375,
RID_SWRevision             = 346,
RID_TamperStatus           = 509,
/// <summary>
/// Ambient and media statistics form blocks of min, max and avg per period. Media uses 293 to 295
/// for month, 296 to 298 for day, 433 to 435 for hour and 447 to 449 for year. Ambient uses 300 to
/// 302, 303 to 305, 436 to 438 and 450 to 452, with the instant values at 292 and 299.
/// </summary>
RID_TempAmbientAvgDay      = 305,
RID_TempAmbientAvgHour     = 438,
RID_TempAmbientAvgMonth    = 302,
RID_TempAmbientAvgYear     = 452,
RID_TempAmbientInstant     = 299,
RID_TempAmbientMaxDay      = 304,
RID_TempAmbientMaxHour     = 437,
RID_TempAmbientMaxMonth    = 301,
RID_TempAmbientMaxYear     = 451,
RID_TempAmbientMinDay      = 303,
RID_TempAmbientMinHour     = 436,
RID_TempAmbientMinMonth    = 300,
RID_TempAmbientMinYear     = 450,
RID_TempAvgTime            = 530,
RID_TempMediaAvgDay        = 298,
RID_TempMediaAvgHour       = 435,
RID_TempMediaAvgMonth      = 295,
RID_TempMediaAvgYear       = 449,
RID_TempMediaInstant       = 292,
RID_TempMediaMaxDay        = 297,
RID_TempMediaMaxHour       = 434,
RID_TempMediaMaxMonth      = 294,
RID_TempMediaMaxYear       = 448,
RID_TempMediaMinDay        = 296,
RID_TempMediaMinHour       = 433,
RID_TempMediaMinMonth      = 293,
RID_TempMediaMinYear       = 447,
RID_TestRegister           = 453,
RID_TestTimeLeft           = 289,
RID_Time                   = 348,
RID_TimeInSeconds          = 516,
RID_TimeStampCalculation   = 349,
RID_TimeStampCurrent       = 350,
RID_TypeNo                 = 254,
RID_UK1                    = 245,
RID_UK2                    = 246,
RID_UK3                    = 247,
RID_UniversalMeterID       = 279,
RID_UsedStack              = 429,
RID_V1                     = 68,
RID_V1HighRes              = 239,
RID_V1Reverse              = 243,
RID_WaterInfoBits          = 458,
RID_XDay_Month1            = 329,
RID_XDay_Month2            = 330,
RID_XDay_Year1             = 327,
RID_XDay_Year2             = 328,
}



}
