/* Stand-in for HpBLogic.dll, the maker's battery health logic (outside code).
 * BatteryFunctionalTest grades a battery from its BatteryInfo and the flags BatteryTest works out, in the codes
 * Battery Check (csSettings) names: an alarm (64-71) first; else the health, OK 0, WEAK 16, CALIBRATE 32 or
 * VERY_WEAK 48, plus the first condition that limits the test: 1 no AC, 2 multi battery, 3 temperature,
 * 4 deep discharge. A C# bool arrives as a 4-byte int. */

typedef struct {
    unsigned short CellVoltage1, CellVoltage2, CellVoltage3, CellVoltage4;
    unsigned short Current, CycleCount, DesignCapacity, DesignVoltage, FullChargeCapacity;
    unsigned short MaxError, StatusWord, Temperature, Voltage;
} BatteryInfo;

#define OVER_CHARGED_ALARM 0x8000
#define OVER_TEMP_ALARM 0x1000

static unsigned short cell_spread(const BatteryInfo *b)
{
    unsigned short cells[4] = { b->CellVoltage1, b->CellVoltage2, b->CellVoltage3, b->CellVoltage4 };
    unsigned short low = 0xFFFF, high = 0;
    int i;
    for (i = 0; i < 4; i++) {
        if (cells[i] == 0) continue;
        if (cells[i] < low) low = cells[i];
        if (cells[i] > high) high = cells[i];
    }
    return high > low ? high - low : 0;
}

unsigned short BatteryFunctionalTest(BatteryInfo b, int ACPowerOn, unsigned short ChargeCapacity, int ChargeTest,
                                     int MultiBatteryCharge, int TempCharge, int DeepDischarge, int FullCharge)
{
    unsigned short health;

    if (b.StatusWord & OVER_TEMP_ALARM) return 65;                          /* TEMPERATURE_ALARM */
    if (b.StatusWord & OVER_CHARGED_ALARM) return 67;                       /* OVERCHARGE_ALARM */
    if (cell_spread(&b) > 500) return 64;                                   /* BAD_CELL */
    if (b.Voltage > b.DesignVoltage + b.DesignVoltage / 5) return 70;       /* VOLTAGE_OUT_OF_SPEC */
    if (b.FullChargeCapacity == 0 || b.FullChargeCapacity > b.DesignCapacity + b.DesignCapacity / 2)
        return 71;                                                          /* CORRUPT_CAPACITY */
    if (ChargeTest && b.Current == 0) return 69;                            /* NOT_CHARGING */

    if (ChargeCapacity < 40) health = 48;                                   /* VERY_WEAK */
    else if (b.MaxError > 10 && !FullCharge) health = 32;                   /* CALIBRATE */
    else if (ChargeCapacity < 60) health = 16;                              /* WEAK */
    else health = 0;                                                        /* OK */

    if (!ACPowerOn) return health + 1;
    if (!MultiBatteryCharge) return health + 2;
    if (!TempCharge) return health + 3;
    if (DeepDischarge) return health + 4;
    return health;
}
