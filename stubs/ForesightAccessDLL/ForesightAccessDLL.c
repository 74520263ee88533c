/*
 * Stand-in for the launch monitor's native SDK library ForesightAccessDLL.dll.
 *
 * The real library talks to a launch monitor, a device these machines lack. This stand-in
 * plays one plain device in-process so that every ForesightSdk call runs: a configuration
 * file, set-up and shutdown, a status, shot events played by FS_StandInSwing, a ball flight
 * model (gravity and a constant wind drift, no drag or lift), replay and a shot counter that
 * never accepts a recharge. Built with gcc as ForesightAccessDLL.dll.so by
 * ForesightAccessDLL.targets.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define FS_SUCCESS 0
#define FS_ERROR -1
#define FS_NOT_INITALIZED -2
#define FS_INITIALIZE_FAILED -3
#define FS_NO_LAUNCH_MON -5
#define FS_INVALID_ARGUMENTS -6
#define FS_INSTANCE_RUNNING -9

#define LM_STATUS_CONNECTED 1
#define LM_STATUS_DISCONNECTED 2
#define FS_NOT_AVAILABLE 16777215.0

#define SHOT_RECEIVED 1
#define SCREEN_IMPACT 2
#define SPIN_RECEIVED 3
#define HMT_DATA_RECEIVED 5

#define STANDIN_VERSION "StandIn 1.0.0"
#define CONFIG_FILE_NAME "LaunchMonitor.cfg"
#define CONFIG_VERSION_LINE "CONFIG_VERSION=1\n"
#define DEVICE_FIRMWARE "1.0.0-standin"
#define DEVICE_SERIAL "STANDIN-0001"
#define DEVICE_HARDWARE "SI-1"
#define DEVICE_HMT_SERIAL 4711
#define DEVICE_SHOT_COUNT 100
#define SCREEN_DISTANCE_METERS 7.0
#define GRAVITY 9.80665
#define DEG_TO_RAD (M_PI / 180.0)

#pragma pack(push, 1)

typedef struct
{
    double XstartPosMeters, YstartPosMeters, ZstartPosMeters;
    double BallSpeedMeterPerSec, ElevationDeg, AzimuthDeg;
    double BackSpinRpm, SideSpinRpm;
} BallFlightStart;

typedef struct
{
    double XstartPosMeters, YstartPosMeters, ZstartPosMeters;
    double BallSpeedMeterPerSec, ElevationDeg, AzimuthDeg;
    double BackSpinAtLaunchRpm, SideSpinAtLaunchRpm;
    double BackSpinInFlightRpm, SideSpinInFlightRpm;
    double TimeSpinReceivedSec;
    int32_t IsFlightSpinAvailable;
} ReplayPacket;

typedef struct
{
    double Speed, VPath, HPath, FaceAngle, Lie, Loft, HImpact, VImpact;
    double FAxisDegrees, EffectiveLoftDegrees;
    double StableTopXMm, StableTopYMm, StableMidXMm, StableMidYMm;
    double StableBotXMm, StableBotYMm, StableHeelXMm, StableHeelYMm;
    int32_t ShotID, LMIndex;
} HeadMeasurementDataReplay;

typedef struct
{
    char FirmwareVers[20];
    char SerialNum[30];
    char HardwareVers[10];
    uint32_t StausFlags;
    int32_t LMIndex;
} LaunchMonitorStatus;

typedef struct
{
    int32_t EventID;
    double XstartMeters, YstartMeters, ZstartMeters;
    double AzimuthDegrees, ElevationDegrees, SpeedMetersPerSecond;
    double BackSpinRpm, SideSpinRpm, TotalSpinRpm;
    double SecondsSinceContact;
    int32_t ShotID, LMIndex;
} ShotData;

typedef struct
{
    char CountData[33];
} RechargeableShotCountData;

typedef struct
{
    int32_t shot_counter_state;
    int32_t shots_remaining;
} QueryShotCounterData;

typedef struct
{
    int32_t EventID;
    double BackSpinRpm, SideSpinRpm, TotalSpinRpm;
    int32_t ShotID, LMIndex;
} SpinData;

typedef struct
{
    int32_t EventID;
    int32_t ImpactScreen;
    double XPosOnScreen, YPosOnScreen, ZPosOnScreen;
    double TimeToImpactMs;
    double AzimuthDegreesAtScreen, ElevationDegreesAtScreen, SpeedMetersPerSecondAtScreen;
    double BackSpinRpm, SideSpinRpm, TotalSpinRpm;
    int32_t ShotID, LMIndex;
    double TimeFromContactToScreenMs;
} ScreenImpactData;

typedef struct
{
    int32_t EventID;
    double Speed, VPath, HPath, FaceAngle, Lie, Loft, HImpact, VImpact;
    double FAxisDegrees, EffectiveLoftDegrees;
    double StableTopXMm, StableTopYMm, StableMidXMm, StableMidYMm;
    double StableBotXMm, StableBotYMm, StableHeelXMm, StableHeelYMm;
    double ClosingRateDegSec, ClubSpeedAtImpactMPH;
    int32_t ShotID, LMIndex;
} HeadMeasurementData;

typedef struct
{
    double Time;
    float X, Y, Z, Vx, Vy, Vz, S;
    uint16_t Spin, InUse;
} BallPosition;

#pragma pack(pop)

typedef int (*FsEventCallback)(void* pEventInfo, void* pContext);

/* a ball flight: launch values, the wind at the time it was started and whether one is set */
typedef struct
{
    BallFlightStart Launch;
    double WindX, WindY;
    int Started;
} Flight;

static int m_Initialized = 0;
static FsEventCallback m_Callback = NULL;
static void* m_CallbackContext = NULL;
static double m_WindX = 0.0, m_WindY = 0.0;
static int m_NextShotID = 1;
static int m_ShotsRemaining = DEVICE_SHOT_COUNT;
static int m_HaveShot = 0;
static ShotData m_LastShot;
static SpinData m_LastSpin;
static HeadMeasurementData m_LastHmt;
static Flight m_BallFlight, m_ReplayFlight;

/* UTF-16 string (CharSet.Unicode) to UTF-8, cut at size */
static void Utf16ToUtf8(const uint16_t* in, char* out, size_t size)
{
    size_t n = 0;
    while (in != NULL && *in != 0)
    {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        }
        char buf[4];
        size_t len;
        if (c < 0x80) { buf[0] = (char)c; len = 1; }
        else if (c < 0x800) { buf[0] = (char)(0xC0 | (c >> 6)); buf[1] = (char)(0x80 | (c & 0x3F)); len = 2; }
        else if (c < 0x10000) { buf[0] = (char)(0xE0 | (c >> 12)); buf[1] = (char)(0x80 | ((c >> 6) & 0x3F)); buf[2] = (char)(0x80 | (c & 0x3F)); len = 3; }
        else { buf[0] = (char)(0xF0 | (c >> 18)); buf[1] = (char)(0x80 | ((c >> 12) & 0x3F)); buf[2] = (char)(0x80 | ((c >> 6) & 0x3F)); buf[3] = (char)(0x80 | (c & 0x3F)); len = 4; }
        if (n + len >= size)
        {
            break;
        }
        memcpy(out + n, buf, len);
        n += len;
    }
    out[n] = 0;
}

static void ConfigFilePath(const uint16_t* configDirPath, char* path, size_t size)
{
    char dir[4096];
    Utf16ToUtf8(configDirPath, dir, sizeof(dir));
    snprintf(path, size, "%s/%s", dir, CONFIG_FILE_NAME);
}

/* true when the file holds a configuration of this version */
static int HasConfiguration(const char* path)
{
    char line[64] = "";
    FILE* file = fopen(path, "r");
    if (file == NULL)
    {
        return 0;
    }
    if (fgets(line, sizeof(line), file) == NULL)
    {
        line[0] = 0;
    }
    fclose(file);
    return strcmp(line, CONFIG_VERSION_LINE) == 0;
}

static Flight MakeFlight(const BallFlightStart* launch)
{
    Flight flight;
    flight.Launch = *launch;
    flight.WindX = m_WindX;
    flight.WindY = m_WindY;
    flight.Started = 1;
    return flight;
}

static double TotalSpin(const BallFlightStart* launch)
{
    return sqrt(launch->BackSpinRpm * launch->BackSpinRpm + launch->SideSpinRpm * launch->SideSpinRpm);
}

static void FlightVelocity(const Flight* flight, double* vx, double* vy, double* vz)
{
    double speed = flight->Launch.BallSpeedMeterPerSec;
    double el = flight->Launch.ElevationDeg * DEG_TO_RAD;
    double az = flight->Launch.AzimuthDeg * DEG_TO_RAD;
    *vx = speed * cos(el) * cos(az) + flight->WindX;
    *vy = speed * cos(el) * sin(az) + flight->WindY;
    *vz = speed * sin(el);
}

/* time at which the ball comes down to z = 0 */
static double LandingTime(const Flight* flight)
{
    double vx, vy, vz;
    double z0 = flight->Launch.ZstartPosMeters;
    FlightVelocity(flight, &vx, &vy, &vz);
    return (vz + sqrt(vz * vz + 2.0 * GRAVITY * (z0 > 0.0 ? z0 : 0.0))) / GRAVITY;
}

/* time at which the ball reaches the screen, or -1 when it lands first */
static double ScreenTime(const Flight* flight)
{
    double vx, vy, vz;
    FlightVelocity(flight, &vx, &vy, &vz);
    if (vx <= 0.0)
    {
        return -1.0;
    }
    double t = (SCREEN_DISTANCE_METERS - flight->Launch.XstartPosMeters) / vx;
    return (t >= 0.0 && t <= LandingTime(flight)) ? t : -1.0;
}

static BallPosition PositionAt(const Flight* flight, double t)
{
    double vx, vy, vz;
    BallPosition pos;
    FlightVelocity(flight, &vx, &vy, &vz);
    pos.Time = t;
    pos.X = (float)(flight->Launch.XstartPosMeters + vx * t);
    pos.Y = (float)(flight->Launch.YstartPosMeters + vy * t);
    pos.Z = (float)(flight->Launch.ZstartPosMeters + vz * t - 0.5 * GRAVITY * t * t);
    pos.Vx = (float)vx;
    pos.Vy = (float)vy;
    pos.Vz = (float)(vz - GRAVITY * t);
    pos.S = (float)TotalSpin(&flight->Launch);
    pos.Spin = 1;
    pos.InUse = 1;
    return pos;
}

/* positions from start at interval until the buffer is full or the flight has ended */
static void FillFlight(const Flight* flight, double start, double interval, BallPosition* buffer,
                       int capacity, int* count, int clipAtScreen)
{
    double end = LandingTime(flight);
    double screen = clipAtScreen ? ScreenTime(flight) : -1.0;
    if (screen >= 0.0)
    {
        end = screen;
    }

    int n = 0;
    while (n < capacity)
    {
        double t = start + n * interval;
        if (t >= end)
        {
            buffer[n++] = PositionAt(flight, end);
            break;
        }
        buffer[n++] = PositionAt(flight, t);
        if (interval <= 0.0)
        {
            break;
        }
    }
    *count = n;
}

static int GetSegment(const Flight* flight, double start, double interval, BallPosition* buffer,
                      int capacity, int* count)
{
    if (!m_Initialized)
    {
        return FS_NO_LAUNCH_MON;
    }
    if (start < 0.001)
    {
        return FS_INVALID_ARGUMENTS;
    }
    if (!flight->Started)
    {
        return FS_ERROR;
    }
    FillFlight(flight, start, interval, buffer, capacity, count, 0);
    return FS_SUCCESS;
}

static int CheckLaunchMonitor(int lmIndex)
{
    return (m_Initialized && lmIndex == 0) ? FS_SUCCESS : FS_NO_LAUNCH_MON;
}

/* replay data needs a launch monitor and a shot */
static int CheckLastShot(void)
{
    if (!m_Initialized)
    {
        return FS_NO_LAUNCH_MON;
    }
    return m_HaveShot ? FS_SUCCESS : FS_ERROR;
}

static void Report(void* eventInfo)
{
    if (m_Callback != NULL)
    {
        m_Callback(eventInfo, m_CallbackContext);
    }
}

int FS_GetForesightVersion(uint16_t* version, int maxLength)
{
    const char* text = STANDIN_VERSION;
    int i;
    if (maxLength <= 0)
    {
        return FS_INVALID_ARGUMENTS;
    }
    for (i = 0; text[i] != 0 && i < maxLength - 1; i++)
    {
        version[i] = (uint16_t)text[i];
    }
    version[i] = 0;
    return FS_SUCCESS;
}

int FS_InitConfiguration(const uint16_t* configDirPath)
{
    char path[4200];
    ConfigFilePath(configDirPath, path, sizeof(path));
    if (HasConfiguration(path))
    {
        return FS_SUCCESS;
    }
    FILE* file = fopen(path, "w");
    if (file == NULL)
    {
        return FS_ERROR;
    }
    fputs(CONFIG_VERSION_LINE, file);
    fputs("LM_INDEX=0\n", file);
    fclose(file);
    return FS_SUCCESS;
}

int FS_Initialize(const uint16_t* configDirPath, uint32_t flags, const uint16_t* username,
                  const uint16_t* password)
{
    char path[4200];
    (void)flags;
    if (m_Initialized)
    {
        return FS_INSTANCE_RUNNING;
    }
    ConfigFilePath(configDirPath, path, sizeof(path));
    if (!HasConfiguration(path))
    {
        return FS_INITIALIZE_FAILED;
    }
    /* no account server can be had here, so any credentials fail */
    if ((username != NULL && username[0] != 0) || (password != NULL && password[0] != 0))
    {
        return FS_INITIALIZE_FAILED;
    }
    m_Initialized = 1;
    m_NextShotID = 1;
    m_HaveShot = 0;
    m_BallFlight.Started = 0;
    m_ReplayFlight.Started = 0;
    return FS_SUCCESS;
}

int FS_Shutdown(uint32_t reserved)
{
    (void)reserved;
    if (!m_Initialized)
    {
        return FS_NOT_INITALIZED;
    }
    m_Initialized = 0;
    return FS_SUCCESS;
}

int FS_GetHMTSerialNumber(int lmIndex, int32_t* hmtSerialNumber)
{
    *hmtSerialNumber = (int32_t)0xFFFFFFFF;
    if (!m_Initialized)
    {
        return FS_NOT_INITALIZED;
    }
    if (lmIndex != 0)
    {
        return FS_NO_LAUNCH_MON;
    }
    *hmtSerialNumber = DEVICE_HMT_SERIAL;
    return FS_SUCCESS;
}

int FS_SetEventCallback(FsEventCallback eventCallback, void* pContext)
{
    m_Callback = eventCallback;
    m_CallbackContext = pContext;
    return FS_SUCCESS;
}

int FS_GetLaunchMonitorStatus(int launchMonitorIndex, LaunchMonitorStatus* status)
{
    if (launchMonitorIndex != 0)
    {
        return FS_NO_LAUNCH_MON;
    }
    memset(status, 0, sizeof(*status));
    strncpy(status->FirmwareVers, DEVICE_FIRMWARE, sizeof(status->FirmwareVers) - 1);
    strncpy(status->SerialNum, DEVICE_SERIAL, sizeof(status->SerialNum) - 1);
    strncpy(status->HardwareVers, DEVICE_HARDWARE, sizeof(status->HardwareVers) - 1);
    status->StausFlags = m_Initialized ? LM_STATUS_CONNECTED : LM_STATUS_DISCONNECTED;
    status->LMIndex = 0;
    return FS_SUCCESS;
}

int FS_GetBallFlight(const BallFlightStart* launchConditions, double startingTime, double timeInterval,
                     BallPosition* flightDataBuffer, int bufferCapacity, int* numberOfBallPositions,
                     int clipAfterImpact)
{
    Flight flight = MakeFlight(launchConditions);
    FillFlight(&flight, startingTime, timeInterval, flightDataBuffer, bufferCapacity,
               numberOfBallPositions, clipAfterImpact);
    return FS_SUCCESS;
}

int FS_StartBallFlight(const BallFlightStart* ballFlightStart)
{
    if (!m_Initialized)
    {
        return FS_NO_LAUNCH_MON;
    }
    m_BallFlight = MakeFlight(ballFlightStart);
    return FS_SUCCESS;
}

int FS_GetBallFlightSegment(double requestedStartTimeInSec, double timeIncrementInSec,
                            BallPosition* outputArray, int nBallsRequested, int* numberReturned)
{
    return GetSegment(&m_BallFlight, requestedStartTimeInSec, timeIncrementInSec, outputArray,
                      nBallsRequested, numberReturned);
}

int FS_SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure)
{
    (void)airPressure;
    m_WindX = windSpeedInMetersPerSec * cos(windDirDeg * DEG_TO_RAD);
    m_WindY = windSpeedInMetersPerSec * sin(windDirDeg * DEG_TO_RAD);
    return FS_SUCCESS;
}

int FS_GetReplayPacket(ReplayPacket* replayPacket)
{
    int result = CheckLastShot();
    if (result != FS_SUCCESS)
    {
        return result;
    }
    replayPacket->XstartPosMeters = m_LastShot.XstartMeters;
    replayPacket->YstartPosMeters = m_LastShot.YstartMeters;
    replayPacket->ZstartPosMeters = m_LastShot.ZstartMeters;
    replayPacket->BallSpeedMeterPerSec = m_LastShot.SpeedMetersPerSecond;
    replayPacket->ElevationDeg = m_LastShot.ElevationDegrees;
    replayPacket->AzimuthDeg = m_LastShot.AzimuthDegrees;
    replayPacket->BackSpinAtLaunchRpm = m_LastShot.BackSpinRpm;
    replayPacket->SideSpinAtLaunchRpm = m_LastShot.SideSpinRpm;
    replayPacket->BackSpinInFlightRpm = m_LastSpin.BackSpinRpm;
    replayPacket->SideSpinInFlightRpm = m_LastSpin.SideSpinRpm;
    /* the stand-in measures the spin at contact */
    replayPacket->TimeSpinReceivedSec = 0.0;
    replayPacket->IsFlightSpinAvailable = 1;
    return FS_SUCCESS;
}

int FS_GetLastHMTData(HeadMeasurementDataReplay* hmtData)
{
    int result = CheckLastShot();
    if (result != FS_SUCCESS)
    {
        return result;
    }
    /* both layouts hold the same measurements, Speed to StableHeelYMm, in the same order */
    memcpy(&hmtData->Speed, &m_LastHmt.Speed, 18 * sizeof(double));
    hmtData->ShotID = m_LastHmt.ShotID;
    hmtData->LMIndex = m_LastHmt.LMIndex;
    return FS_SUCCESS;
}

int FS_StartReplay(const ReplayPacket* replayPacket)
{
    BallFlightStart launch;
    if (!m_Initialized)
    {
        return FS_NO_LAUNCH_MON;
    }
    /* a replay packet starts with the launch values, in BallFlightStart's order */
    memcpy(&launch, replayPacket, sizeof(launch));
    m_ReplayFlight = MakeFlight(&launch);
    return FS_SUCCESS;
}

int FS_GetBallReplaySegment(double requestedStartTimeInSec, double timeIncrementInSec,
                            BallPosition* outputArray, int nBallsRequested, int* numberReturned)
{
    return GetSegment(&m_ReplayFlight, requestedStartTimeInSec, timeIncrementInSec, outputArray,
                      nBallsRequested, numberReturned);
}

int FS_GetShotCounter(int lmIndex, QueryShotCounterData* countData)
{
    int result = CheckLaunchMonitor(lmIndex);
    if (result != FS_SUCCESS)
    {
        return result;
    }
    countData->shot_counter_state = m_ShotsRemaining > 0 ? 1 : 0;
    countData->shots_remaining = m_ShotsRemaining;
    return FS_SUCCESS;
}

int FS_GetRechargeRequestCode(int lmIndex, RechargeableShotCountData* countData)
{
    int result = CheckLaunchMonitor(lmIndex);
    if (result != FS_SUCCESS)
    {
        return result;
    }
    snprintf(countData->CountData, sizeof(countData->CountData), "%s-%04d", DEVICE_SERIAL, m_ShotsRemaining);
    return FS_SUCCESS;
}

/* a recharge is a purchase, which cannot be made here: no code is ever accepted */
int FS_RechargeShot(int lmIndex, const RechargeableShotCountData* countData)
{
    int result = CheckLaunchMonitor(lmIndex);
    (void)countData;
    return result != FS_SUCCESS ? result : FS_ERROR;
}

/*
 * Not part of the real library: plays a golfer's swing as the launch monitor reports it.
 * Reports a shot, its spin, its screen impact and the club's HMT data to the event callback
 * on the caller's thread. Refused when no launch monitor is set up or no shots remain.
 */
int FS_StandInSwing(const BallFlightStart* launch, const HeadMeasurementData* club)
{
    if (!m_Initialized)
    {
        return FS_NO_LAUNCH_MON;
    }
    if (m_ShotsRemaining <= 0)
    {
        return FS_ERROR;
    }
    m_ShotsRemaining--;

    int shotID = m_NextShotID++;
    double totalSpin = TotalSpin(launch);

    memset(&m_LastShot, 0, sizeof(m_LastShot));
    m_LastShot.EventID = SHOT_RECEIVED;
    m_LastShot.XstartMeters = launch->XstartPosMeters;
    m_LastShot.YstartMeters = launch->YstartPosMeters;
    m_LastShot.ZstartMeters = launch->ZstartPosMeters;
    m_LastShot.AzimuthDegrees = launch->AzimuthDeg;
    m_LastShot.ElevationDegrees = launch->ElevationDeg;
    m_LastShot.SpeedMetersPerSecond = launch->BallSpeedMeterPerSec;
    m_LastShot.BackSpinRpm = launch->BackSpinRpm;
    m_LastShot.SideSpinRpm = launch->SideSpinRpm;
    m_LastShot.TotalSpinRpm = totalSpin;
    m_LastShot.ShotID = shotID;

    memset(&m_LastSpin, 0, sizeof(m_LastSpin));
    m_LastSpin.EventID = SPIN_RECEIVED;
    m_LastSpin.BackSpinRpm = launch->BackSpinRpm;
    m_LastSpin.SideSpinRpm = launch->SideSpinRpm;
    m_LastSpin.TotalSpinRpm = totalSpin;
    m_LastSpin.ShotID = shotID;

    ScreenImpactData impact;
    Flight flight = MakeFlight(launch);
    double t = ScreenTime(&flight);
    memset(&impact, 0, sizeof(impact));
    impact.EventID = SCREEN_IMPACT;
    impact.ImpactScreen = t >= 0.0;
    if (impact.ImpactScreen)
    {
        BallPosition pos = PositionAt(&flight, t);
        double horizontal = sqrt((double)pos.Vx * pos.Vx + (double)pos.Vy * pos.Vy);
        impact.XPosOnScreen = pos.X;
        impact.YPosOnScreen = pos.Y;
        impact.ZPosOnScreen = pos.Z;
        impact.TimeToImpactMs = t * 1000.0;
        impact.AzimuthDegreesAtScreen = atan2(pos.Vy, pos.Vx) / DEG_TO_RAD;
        impact.ElevationDegreesAtScreen = atan2(pos.Vz, horizontal) / DEG_TO_RAD;
        impact.SpeedMetersPerSecondAtScreen = sqrt(horizontal * horizontal + (double)pos.Vz * pos.Vz);
        impact.TimeFromContactToScreenMs = t * 1000.0;
    }
    else
    {
        impact.XPosOnScreen = impact.YPosOnScreen = impact.ZPosOnScreen = FS_NOT_AVAILABLE;
        impact.TimeToImpactMs = impact.TimeFromContactToScreenMs = FS_NOT_AVAILABLE;
        impact.AzimuthDegreesAtScreen = impact.ElevationDegreesAtScreen = FS_NOT_AVAILABLE;
        impact.SpeedMetersPerSecondAtScreen = FS_NOT_AVAILABLE;
    }
    impact.BackSpinRpm = launch->BackSpinRpm;
    impact.SideSpinRpm = launch->SideSpinRpm;
    impact.TotalSpinRpm = totalSpin;
    impact.ShotID = shotID;

    m_LastHmt = *club;
    m_LastHmt.EventID = HMT_DATA_RECEIVED;
    m_LastHmt.ShotID = shotID;
    m_LastHmt.LMIndex = 0;
    m_HaveShot = 1;

    Report(&m_LastShot);
    Report(&m_LastSpin);
    Report(&impact);
    Report(&m_LastHmt);
    return FS_SUCCESS;
}
