/*
 * Holds a speaker's settings: name and speaker id, version and changeIteration, parent ids, user
 * words, replacement rules and named properties. Properties are read and written by name as
 * string, int or float, with has and type queries; words and rules are added, looked up and
 * removed individually. deepCopy, equalContent, mergeParentSettings and toJson work on whole
 * settings objects.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("18A0373B-7A52-40E7-B310-BB06D6806A87")]
    public interface IUserSettings : IRefObject, IDisposable
    {
        int changeIteration { get; set; }
        string name { get; set; }
        string[] parentIds { get; set; }
        string[] propertyNames { get; }
        IReplacementRule[] replacementRules { get; set; }
        string speakerId { get; set; }
        int version { get; set; }
        IUserWord[] words { get; set; }
        void addReplacementRule(IReplacementRule arg1);
        void configureWord(IUserWord arg1);
        IUserSettings deepCopy();
        bool equalContent(IUserSettings arg1);
        float getFloatProperty(string propName);
        int getIntProperty(string propName);
        string getProperty(string propName);
        /// <summary>
        /// Returns the type as an int code rather than as an enum.
        /// </summary>
        int getPropertyType(string propName);
        IReplacementRule[] getReplacementRulesBySource(string arg1);
        IReplacementRule[] getReplacementRulesByTarget(string arg1);
        IUserWord getWord(string arg1);
        bool hasFloatProperty(string arg1);
        bool hasIntProperty(string arg1);
        bool hasProperty(string propName);
        void mergeParentSettings(IUserSettings arg1);
        bool removeReplacementRule(IReplacementRule arg1);
        void removeWord(string arg1);
        void setFloatProperty(string propName, float propValue);
        void setIntProperty(string propName, int propValue);
        void setProperty(string propName, string propValue);
        string toJson();
    }
}
