/*
 * Holds a job's short name and its font color for display, both set by the constructor.
 */
using System;
using App.View.Common;

public class JobShortNameModel : App.Model.ModelBase
{
    public String name;
    public TextViewSetting.FontColor color;

    public JobShortNameModel(string name, TextViewSetting.FontColor color)
    {
        this.name = name;
        this.color = color;
    }
}
