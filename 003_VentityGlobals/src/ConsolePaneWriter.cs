/*
 * Accumulates console text in a StringBuilder and raises TextChanged after each change. A listener
 * can then redraw everything on Replace, or add only AppendedText on Append. Channel-tagged writes
 * are dropped unless the channel is enabled. The constructor enables every channel except
 * Reporting, and enables Profiling only when a debugger is attached. Timestamped entries always
 * begin on a fresh line and end with "\n".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace VentityGlobals
{
    public class TextChangedEventArgs : EventArgs
    {
        public enum EventType { Replace, Append }
        public EventType ChangeType { get; }
        public string AppendedText { get; }

        /// <summary>
        /// appendedText stays null for Replace events, because the listener re-reads Text instead.
        /// </summary>
        public TextChangedEventArgs(EventType type, string appendedText=null)
        {
            ChangeType = type;
            AppendedText = appendedText;
        }
    }

    public class ConsolePaneWriter
    {
        public enum Channel { Profiling, ModelExecution, DataLoading, DataEntityType, DataExporting,
            DataFormatter, Reporting }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        private readonly HashSet<Channel> _enabledChannels = new HashSet<Channel>();
        private StringBuilder _contents;

        public ConsolePaneWriter()
        {
            _contents = new StringBuilder();
            if (Debugger.IsAttached)
            {
                _enabledChannels.Add(Channel.Profiling);
                
            }
            _enabledChannels.Add(Channel.ModelExecution);
            _enabledChannels.Add(Channel.DataLoading);
            _enabledChannels.Add(Channel.DataEntityType);
            _enabledChannels.Add(Channel.DataExporting);
            _enabledChannels.Add(Channel.DataFormatter);
        }

        public string Text => _contents.ToString();

        protected virtual void OnTextChangedEvent(TextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        public void Clear()
        {
            _contents.Clear();
            OnTextChangedEvent(new TextChangedEventArgs(TextChangedEventArgs.EventType.Replace));
        }

        public void ReplaceAll(string text)
        {
            _contents.Clear();
            _contents.Append(text);
            OnTextChangedEvent(new TextChangedEventArgs(TextChangedEventArgs.EventType.Replace));
        }

        public void Append(string text)
        {
            _contents.Append(text);
            OnTextChangedEvent(new TextChangedEventArgs(TextChangedEventArgs.EventType.Append, text));
        }

        public void AppendLine(string text)
        {
            // Routes through Append, so a single Append event carries the text with its newline.
            Append(text + "\n");
        }

        public void AppendWithTimestamp(Channel channel, string text)
        {
            // Writes to a disabled channel, such as Reporting, are silently ignored.
            if (_enabledChannels.Contains(channel)) AppendWithTimestamp(text);
        }

        public void AppendWithTimestamp(string text)
        {
            var timestampedText = new StringBuilder();
            // If the existing text is "abc", a "\n" is added first, so the entry is "\n<time>:
            // msg\n"; empty text or text ending in "\n" gets no prefix.
            if (_contents.Length > 0 && _contents[_contents.Length - 1] != '\n')
                timestampedText.Append("\n");
            // DateTime.Now is formatted in the current culture's local time format.
            timestampedText.Append(DateTime.Now + ": ");
            timestampedText.Append(text);
            AppendLine(timestampedText.ToString());
        }
    }
}
