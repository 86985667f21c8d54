/// <summary>
/// Callback type that receives the sender and the changed property's name as a string.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
