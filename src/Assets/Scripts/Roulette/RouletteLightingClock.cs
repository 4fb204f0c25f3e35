/*
 * Rotates a repeating brightness pattern around a lamp ring: lamp i shows template[(i + clock) %
 * template length], and each tickTime the clock moves one step in the chosen direction, wrapping
 * at both ends. Rotate resets and runs template length × 5 ticks; Init must come first.
 */
using System.Collections.Generic;

public class RouletteLightingClock
{
    public enum Direction
    {
        Left = -1,
        None = 0,
        Right = 1
    }
    
    private List<RouletteLamp> lamps;
    private int clock;
    private int ticksLeft;
    private float currentTime;
    private Direction currentDirection;
    private float tickTime;
    private float[] template;
    private int lampsInSegment;
    private int lastLampIndex;

    public RouletteLightingClock Init(List<RouletteLamp> lamps, float tickTime, float[] template)
    {
        this.lamps = lamps;
        this.tickTime = tickTime;
        this.template = template;

        lampsInSegment = template.Length;
        lastLampIndex = lampsInSegment - 1;

        return this;
    }
    
    public void OnFrameUpdate(float dt)
    {
        if (IsInProgress() == false)
        {
            return;
        }
        
        currentTime += dt;
        // At most one tick per frame, even when dt covers several tick times; the remainder
        // carries over.
        if (currentTime >= tickTime)
        {
            currentTime -= tickTime;

            clock += (int)currentDirection;

            if (clock > lastLampIndex)
            {
                clock = 0;
            }

            if (clock < 0)
            {
                clock = lastLampIndex;
            }

            ApplyClock();

            ticksLeft--;
        }
    }

    private void ResetClick()
    {
        ticksLeft = 0;
        clock = 0;
        currentTime = 0f;
        currentDirection = Direction.None;
    }
    
    public void Rotate(Direction direction)
    {
        ResetClick();
        // With a 6-entry template that is 30 ticks, 1.5 s at 0.05 s per tick; nothing is redrawn
        // until the first tick.
        ticksLeft = template.Length * 5;
        currentDirection = direction;
    }
    
    public bool IsInProgress()
    {
        return ticksLeft > 0;
    }
    
    public void ApplyClock()
    {
        for (int i = 0; i < lamps.Count; i++)
        {
            var lamp = lamps[i];
            
            var lampIndex = (i + clock) % lampsInSegment;
            lamp.Lighting = (float) template[lampIndex];
        }
    }
}
