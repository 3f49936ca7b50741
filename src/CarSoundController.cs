/*
 * Turns car speed into a simulated rev value that drives engine audio pitch, a skid or boost
 * sound, and two dashboard needles. Awake creates three looping audio sources. Update samples
 * speed in km/h. Each FixedUpdate, GearChanger updates the gauge value meterBoost (held between 1
 * and gearShiftUpRpm) and the pitch revMultiplier, then the needles and AudioHandler read them.
 * Throttle comes from CarController.Axis, and gearsSpeeds is read as ascending speed thresholds
 * between gears.
 */
using UnityEngine;

public class CarSoundController : MonoBehaviour
{

    public CarController CarController;
    public float[] gearsSpeeds;
    public float gearShiftUpRpm = 2.4f;
    public GameObject needle;
    public GameObject sportNeedle;
    public AudioClip engineSound;
    public AudioClip skidSound;
    public AudioClip constSound;
    AudioSource engineAudioSource;
    AudioSource skidAudioSoruce;
    AudioSource constAudioSource;//embient or background sound
    float skidSoundVolume = 1f;
    float revMultiplier = 1f;
    float meterBoost = 1f;
    bool gearShifting = false;
    int currentGear = 1;
    float currentRpm;
    float carSpeed;
    float gearChangeTime = 0f;
    Quaternion startPos;

    void Awake()
    {
        // The engine starts silent; its volume rises with speed in AudioHandler.
        engineAudioSource = gameObject.AddComponent<AudioSource>();
        engineAudioSource.loop = true;
        engineAudioSource.clip = engineSound;
        engineAudioSource.volume = 0;
        engineAudioSource.spatialBlend = 0.8f;
        engineAudioSource.Play();
        skidAudioSoruce = gameObject.AddComponent<AudioSource>();
        skidAudioSoruce.loop = true;
        skidAudioSoruce.clip = skidSound;
        skidAudioSoruce.volume = skidSoundVolume;
        skidAudioSoruce.spatialBlend = 0.8f;
        skidAudioSoruce.Play();
        constAudioSource = gameObject.AddComponent<AudioSource>();
        constAudioSource.loop = true;
        constAudioSource.clip = constSound;
        constAudioSource.volume = 0.1f;
        constAudioSource.spatialBlend = 0.8f;
        constAudioSource.Play();
    }

    void Update()
    {
        //getting car kmph
        carSpeed = GetComponent<Rigidbody>().velocity.magnitude * 3.6f;
    }

    void FixedUpdate()
    {
        // A fixed scale for whole-number percentages: (2.4 - 1) / 100 = 0.014 with defaults.
        currentRpm = PercentOf(gearShiftUpRpm - 1f, 1);
        GearChanger();
        // 0.9 degrees per km/h, so 100 km/h turns the needle -90°.
        needle.transform.localRotation = Quaternion.Euler((Mathf.Abs(carSpeed) * -0.9f), -90, 0);
        // meterBoost 1 gives 0°; the default cap of 2.4 gives -98°.
        sportNeedle.transform.localRotation = Quaternion.Euler(-70 * (meterBoost - 1), -90, 0);
        AudioHandler();
    }

    void AudioHandler()
    {
        engineAudioSource.pitch = revMultiplier;
        // Volume follows speed / 20 only below 14 km/h; above that it keeps its last value, just
        // under 0.7.
        if (carSpeed / 20 < 0.7)
        {
            engineAudioSource.volume = carSpeed / 20;
        }
        skidAudioSoruce.pitch = meterBoost / 2;
        // While not shifting, the second source's volume creeps up 0.05 per step toward
        // meterBoost; a shift pulls it back down.
        if (!gearShifting && skidAudioSoruce.volume < meterBoost )
        {
            skidAudioSoruce.volume += 0.05f;
        }
    }


    float PercentOf(float value, float percent)
    {
        return value / 100 * percent;
    }

    float RpmCalc(float part, float whole)
    {
        // Returns a truncated percentage, e.g. 37 of 80 gives 46.
        return (int)(part / (whole / 100));
    }



    void GearChanger()
    {
        float speed = 0;
        float speedDiff =0;

        if (CarController.Axis("Vertical", CarController.throttleInput) > 0)
        {
            if (!gearShifting)
            {
                // Stops at the band holding carSpeed, leaving its width and offset. With
                // {0,40,80,120} at 50 km/h, i=1 gives width 40 and offset 10, so RpmCalc is 25 and
                // the target is 1 + 0.014 × 25 = 1.35.
                for (int i = 0; i < gearsSpeeds.Length - 1; i++)
                {
                    speed = gearsSpeeds[i + 1] - gearsSpeeds[i];
                    speedDiff = carSpeed - gearsSpeeds[i];

                    // A shift starts once speed reaches the upper bound of currentGear's band.
                    if (currentGear == i && carSpeed >= gearsSpeeds[currentGear + 1])
                    {
                        gearShifting = true;
                    }

                    if (carSpeed < gearsSpeeds[i + 1])
                    {
                        break;
                    }
                }
                // Moves 10% toward the target each step, then caps at gearShiftUpRpm.
                meterBoost = Mathf.Lerp(meterBoost, 1 + (currentRpm * RpmCalc(speedDiff, speed)), 0.1f);
              
                if (meterBoost > gearShiftUpRpm )
                {
                    meterBoost = gearShiftUpRpm ;
                }
                // Keeps the shift timer at zero until a shift begins.
                gearChangeTime = 0;
            }
        }
        else
        {
            // Off throttle, the gauge decays toward 1 and the gear is re-derived from the speed
            // band directly.
            meterBoost = Mathf.Lerp(meterBoost, 1, 0.05f);
            for (int i = 0; i < gearsSpeeds.Length - 1; i++)
            {
                currentGear = i;
                if (carSpeed < gearsSpeeds[i + 1])
                {
                    break;
                }
            }

        }

        // During a shift, band detection above is skipped; after 0.5 s the gear increments and
        // shifting ends.
        if (gearShifting )
        {
       

            if(skidAudioSoruce.volume > 0.2)
            {
                skidAudioSoruce.volume -= 0.05f;
            }

            meterBoost = Mathf.Lerp(meterBoost, 1, 0.01f);
            gearChangeTime += Time.deltaTime;
            if (gearChangeTime > 0.5)
            {
                gearShifting = false;
                currentGear = currentGear + 1;
            }
        }

        // Keeps the gauge at 1 or above.
        if (meterBoost < 1)
        {
            meterBoost = 1;
        }

        // Pitch follows truncated speed: 100 km/h gives 1 + 0.014 × 100 = 2.4.
        revMultiplier = 1 + (currentRpm * RpmCalc(carSpeed, 100));


    }
};
