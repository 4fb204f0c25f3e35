/*
 * Reads a push setting of one or two space-separated integers and reduces push amounts by a resist
 * fraction. The constructor fixes the common and critical values, and GetPush returns one of them
 * by type. ApplyResistTo randomises the resist on its first call and keeps that result for all
 * later calls.
 */
using System;
using UnityEngine;

public class PushInfo
{
    public const float LeastFloatValue = 0.0001f;

    private int common;

    private int critical;

    private float resist;

    private bool randomApplied;

    public PushInfo(string configStr, float resist)
    {
        this.resist = resist;

        var ss = configStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // A single number is the critical push, and common push is then zero. No tokens, or three
        // or more, throw.
        if (ss.Length == 1)//for example "155"
        {
            common = 0;
            critical = Convert.ToInt32(ss[0]);
        }
        else if (ss.Length == 2)
        {
            common = Convert.ToInt32(ss[0]);
            critical = Convert.ToInt32(ss[1]);
        }
        else
        {
            throw new Exception("Invalid push format at: " + configStr);
        }
    }

    public bool HavePush => common != 0 || critical != 0;

    public float ApplyResistTo(float value)
    {
        // The random jitter happens on the first call only. A resist of 1 or more is not jittered
        // and is simply clamped to 1.
        if (!randomApplied)
        {
            if (resist < 1f)
            {
                resist += UnityEngine.Random.Range(-BattleParams.Instance.RandomPushResist, BattleParams.Instance.RandomPushResist);
            }

            resist = Mathf.Clamp(resist, 0f, 1f);

            randomApplied = true;
        }

        if (resist < LeastFloatValue)
            return value;

        // Mathf.Sign returns 1 for zero, so the sign restore below never flips a non-zero result.
        var sign = Mathf.Sign(value);

        // 1. invert value at negative
        value = Mathf.Abs(value);

        // 2. 0.5*0.4 = 0.2
        var res = value * resist;

        // A zero product (value 0) is raised to 1, and the subtraction below then clamps the
        // result back to 0.
        if (res == 0f)
        {
            res = 1f;
        }

        // 3. 0.8 - 0.2 = 0.6
        value -= res;

        if (value < 0f)
        {
            value = 0f;
        }

        // 4. restore previous sign
        return value * sign;
    }


    public int GetPush(PushManager.PushType type)
    {
        switch (type)
        {
            case PushManager.PushType.Common:
                return common;
            case PushManager.PushType.Critical:
                return critical;
            default:
                throw new Exception("Unexpected push type for PushInfo.GetPush: " + type);
        }
    }
}
