namespace Privaria.Grader.Core.Checks.Excel;
