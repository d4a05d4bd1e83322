<Quest>
  <persistentID>1</persistentID>
  <rank>1</rank>
  <name>Welcome to Haven</name>
  <discription>Find your feet in Haven.</discription>
  <objectives>
    <QuestObjective>
      <persistentID>1</persistentID>
      <name>Dock at Haven Station</name>
      <discription>Fly to Haven Station and dock.</discription>
    </QuestObjective>
  </objectives>
  <isMainQuest>true</isMainQuest>
</Quest>
