namespace VelreLin.Utility.GoogleSheet {
}
