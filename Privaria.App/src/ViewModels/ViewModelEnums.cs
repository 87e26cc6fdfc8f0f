/*
 * Declares the panel overlay kinds, including None, and the four step states.
 */
namespace Privaria.App.ViewModels;

public enum PanelOverlay { None, Confirm, Help, Feedback, Settings }
public enum StepState { Pending, Running, Done, Failed }
